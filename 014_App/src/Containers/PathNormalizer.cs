/*
 * Rebuilds a backslash-separated path token by token, keeping runs of leading or doubled
 * separators attached to the next segment and passing every segment through PathDecoder.A before
 * joining them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration;

namespace Containers
{
    /// <summary>
    /// Class to navigate relative paths
    /// </summary>
    internal static class PathNormalizer
    {
        internal static string Normalize(string path)
        {
            string[] tokenizedPath = path.Split('\\');

            List<string> tokenizedPath2 = new List<string>(tokenizedPath.Length);
            string lastToken = "";
            bool isPreviousLastTokenRootUNC = false;

            for (int i = 0; i < tokenizedPath.Length; i++)
            {
                // An empty token means two separators met, and each one adds a backslash to the
                // prefix carried to the next segment. For example, \\server\share splits into "",
                // "", server, share and rejoins as \\server\share, while a trailing separator is
                // dropped.
                if (tokenizedPath[i] == "")
                {
                    lastToken += "\\";
                    isPreviousLastTokenRootUNC = true;
                }
                else
                {
                    if (isPreviousLastTokenRootUNC)
                    {
                        tokenizedPath2.Add(lastToken + tokenizedPath[i]);
                    }
                    else
                    {
                        tokenizedPath2.Add(tokenizedPath[i]);
                    }
                    lastToken = "";
                    isPreviousLastTokenRootUNC = false;
                }
            }

            return string.Join("\\", tokenizedPath2.Select(t => PathDecoder.A(t)));
        }
    }
}

// Stand-in for Fact.Common.XMLExecBuilder of the FactMES client: builds the XML of a command to the MES server.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Fact.Common
{
    public class XMLExecBuilder
    {
        private readonly XElement _command;

        public XMLExecBuilder(string sessionId, string objectName, string methodName)
        {
            _command = new XElement("exec", new XAttribute("session", sessionId), new XAttribute("object", objectName), new XAttribute("method", methodName));
        }

        public void AddParam(string name, object value)
        {
            _command.Add(new XElement("param", new XAttribute("name", name), Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        public string Xml => _command.ToString(SaveOptions.DisableFormatting);
    }
}

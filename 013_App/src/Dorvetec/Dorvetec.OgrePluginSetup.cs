/*
 * Loads the native rendering plugin assembly and creates its root object. The plugin folder is
 * found next to the assembly holding RenderEngine, preferring an x64 or x86 subfolder for the
 * current process. The Plugin property loads the assembly and creates the first type assignable to
 * IOgrePlugin, caching it. CreateRoot uses that instance, then loads optional native plugin files
 * from the same folder, skipping any that are absent or fail.
 */
using App;
using OgreBindingInterfaces;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dorvetec
{
    public class OgrePluginSetup
    {
        private static readonly string DefaultPluginName = "OgreBindingCLI";
        private string pluginName;
        private IOgrePlugin plugin;
        private static readonly string[] PluginNames = new String[ ]
        {
            "Plugin_ParticleFX",
            "Plugin_OctreeSceneManager"
        };
        [DllImport( "kernel32.dll",  SetLastError = true )]
        private static extern bool SetDllDirectory( string pathName );
        /// <summary>
        /// Null, empty or whitespace values fall back to DefaultPluginName, so setting "" gives
        /// "OgreBindingCLI".
        /// </summary>
        public string PluginName
        {
            get
            {
                if ( !string.IsNullOrWhiteSpace( pluginName ) )
                {
                    return pluginName;
                }
                return DefaultPluginName;
            }
            set
            {
                pluginName = value;
            }
        }
        private string GetPluginDirectory()
        {
            // With RenderEngine's assembly in C:\App in a 64-bit process, this yields
            // C:\App\OgreBindingCLI\x64 if that folder exists, otherwise C:\App\OgreBindingCLI.
            string baseDirectory = Path.Combine( Path.GetDirectoryName( typeof( RenderEngine ).Assembly.Location ), PluginName );
            string x86Directory = Path.Combine( baseDirectory, "x86" );
            string x64Directory = Path.Combine( baseDirectory, "x64" );
            if ( Environment.Is64BitProcess )
            {
                if ( Directory.Exists( x64Directory ) )
                {
                    return x64Directory;
                }
                return baseDirectory;
            }
            else
            {
                if ( Directory.Exists( x86Directory ) )
                {
                    return x86Directory;
                }
                return baseDirectory;
            }
        }
        public IOgrePlugin Plugin
        {
            get
            {
                // If the assembly has no matching type, plugin stays null and each later access
                // repeats the whole load.
                if ( plugin == null )
                {
                    var pluginDirectory = GetPluginDirectory();
                    // Lets the native libraries that the plugin assembly depends on resolve from
                    // the plugin folder (a Windows call: elsewhere the loader has no such folder).
                    if ( OperatingSystem.IsWindows() )
                        SetDllDirectory( pluginDirectory );
                    // Adds the folder to the app domain's private probing path so managed
                    // assemblies the plugin references can be found there.
                    AppDomain.CurrentDomain.AppendPrivatePath( pluginDirectory );
                    Type[] types = Assembly.LoadFrom(Path.Combine(pluginDirectory, PluginName + ".dll")).GetTypes();
                    foreach ( Type type in types )
                    {
                        if ( typeof( IOgrePlugin ).IsAssignableFrom( type ) )
                        {
                            // Passing true allows a non-public parameterless constructor.
                            plugin = (IOgrePlugin)Activator.CreateInstance( type, true );
                            break;
                        }
                    }
                }
                return plugin;
            }
        }
        public IOgreRoot CreateRoot( string logFilePath,  IPostCallback postCallback,  RenderApi choice )
        {
            // Calling Plugin first means the plugin assembly is loaded before any native plugin is
            // added to the root.
            IOgreRoot ogreRoot = Plugin.CreateRoot( string.Empty,  logFilePath,  postCallback );
            string pluginDirectory = GetPluginDirectory();
            // The Direct3D11 render system is loaded only for that choice, while every PluginNames
            // entry is tried regardless.
            if ( choice == RenderApi.Direct3D11 )
            {
                LoadPlugin( "RenderSystem_Direct3D11",  pluginDirectory,  ogreRoot );
            }
            string[] array = PluginNames;
            foreach ( string name in array )
            {
                LoadPlugin( name, pluginDirectory, ogreRoot );
            }
            return ogreRoot;
        }
        private void LoadPlugin( string name, string directory, IOgreRoot root )
        {
            string pluginPath = Path.Combine( directory,  name + ".dll" );
            // A missing file is skipped silently; any exception from the root's LoadPlugin is
            // discarded, so the root is returned without that plugin.
            if ( File.Exists( pluginPath ) )
            {
                if ( OperatingSystem.IsWindows() )
                    SetDllDirectory( directory );
                try
                {
                    root.LoadPlugin( pluginPath );
                }
                catch
                {
                }
            }
        }
    }
}

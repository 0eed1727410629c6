using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

using App.Commands;
using App.FunctionBases;
using App.ResourceLocations;
using App.Support2;
using Commands;
using Constraints;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    /// <summary>Command to list the available file stores.</summary>
    internal class ListFileStoresCommand : CommandBase
    {
        /// <summary>Construct this command.</summary>
        public ListFileStoresCommand() : base(DorvetecCommand.ListFileStores)
        {
        }

        /// <summary>Handler for harvesting values from the command environment for menu.</summary>
        public override CommandItem.ValueHandler HarvestValuesHandler
        { 
            get
            {
                return delegate (CommandItem context)
                {
                    ProjectController controller = context.GetCommandManager().GetController();

                    List<IMenuItem> iconInfo = new List<IMenuItem>();

                    // Builds one menu entry per file store; with no provider the list is empty.
                    IFileConnectorCollection fileStores = FileConnection.GetProvider(controller.GetServices());
                    if (fileStores != null)
                    {
                        for (int fileStoreIndex = 0; fileStoreIndex < fileStores.Count; fileStoreIndex++)
                        {
                            IFileConnector fileStore = fileStores[fileStoreIndex];

                            // The default file store is filtered out.
                            if (fileStore.UniqueID == ItemIdentifiers.DefaultFileStoreId)
                            {
                                continue;
                            }

#pragma warning disable CA1416
                            Image? icon = null;
                            // The icon is decoded from the signature bytes only on Windows and
                            // only when bytes are present; otherwise the entry has no icon.
                            if (fileStore.Signature != null && fileStore.Signature.Length > 0 && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            {
                                icon = Image.FromStream(new MemoryStream(fileStore.Signature));
                            }

                            // Each entry runs the create-file-store command with this store as its
                            // value.
                            iconInfo.Add(new CommandMenuItem(fileStore.Name.Replace("&", "&&"), Dorvetec.Subdermal.DorvetecCommand.CreateFileStore, fileStore, fileStore.Description, icon));
#pragma warning restore CA1416
                        }
                    }

                    return iconInfo;
                };
            } 
        }

        /// <summary>The command short description.</summary>
        public override string ShortDescription => LocalizedStrings.ListFileStoresShortDescription();

        /// <summary>The command long description.</summary>
        public override string LongDescription => LocalizedStrings.ListFileStoresLongDescription();

        /// <summary>Handler for updating the menu.</summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            get
            {
                return context =>
                {
                    // Enabled state is decided by the controller's tree command state.
                    context.GetCommandManager().GetController().UpdateTreeCommandState(context);
                };
            }
        }
    }
}

namespace App.FunctionBases
{
    /// <summary>
    /// The default file store's connector (FileConnectorRegistry's third); the file store list
    /// leaves it out by its id.
    /// </summary>
    internal partial class ItemIdentifiers
    {
        /// <summary>
        /// The default file store's fixed id. The product's own value is not in the source; this is
        /// a new GUID, so a project that saved the default store under another id does not match it.
        /// </summary>
        public static readonly System.Guid DefaultFileStoreId = new System.Guid("fb4ca014-833f-400c-ab76-24ad3969aadb");
    }
}

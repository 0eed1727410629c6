using System;
using Timeline;

namespace App.Elements2
{
    /// <summary>
    /// What the licence wizard asks of the licence manager it runs for: the wizard's settings file,
    /// and the result recorded for an activation key.
    /// </summary>
    internal interface IHostContext
    {
        /// <summary>The path of the wizard's settings file.</summary>
        string l();

        /// <summary>The activation result recorded for the key; Unknown for a key with none.</summary>
        ActivationResults.ActivationResult d(string activationKey);

        /// <summary>
        /// A dialog that takes an activation key for the licence manager.
        /// </summary>
        internal interface ILicenseDialog
        {
            bool ShowForm(IHostContext provider, string forceActivationKey, out bool activationKeySubmitted, Action<string> activationKeyAcquired);
        }
    }
}

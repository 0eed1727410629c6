// Stand-in for QlmLicenseLib, the licence library of the QlmControls / QlmLicenseLib product,
// which no registry serves. It holds no licence and accepts no key: every check refuses, every
// licence read finds nothing, and server look-ups fail with a QlmException.
using System;

namespace QlmLicenseLib
{
   /// <summary>
   /// A licence's state as flags.
   /// </summary>
   [Flags]
   public enum ELicenseStatus
   {
      None = 0,
      EKeyInvalid = 1,
      LicenseMayBeValid = 2,
      InvalidForUpgradeDate = 4
   }

   public class QlmException : Exception
   {
      public QlmException( string message )
         : base( message )
      {
      }
   }

   public interface ILicenseInfo
   {
      string ActivationKey { get; }
      string ComputerKey { get; }
      DateTime ExpiryDate { get; }
      DateTime MaintenanceRenewalDate { get; }
      string FullName { get; }
      string Company { get; }
      string ProductProperties { get; }
   }

   public class QlmProductProperty
   {
      public object PropValue { get; set; }
   }

   public interface IQlmProductProperties
   {
      QlmProductProperty GetProperty( string section, string name );
   }

   /// <summary>
   /// Product properties of a licence. Signed properties are never accepted, so no property is
   /// ever read into them.
   /// </summary>
   public class QlmProductProperties : IQlmProductProperties
   {
      public QlmProductProperties()
      {
      }

      public QlmProductProperties( string properties )
      {
      }

      public QlmProductProperty GetProperty( string section, string name )
      {
         return null;
      }

      /// <summary>
      /// Refuses every signature.
      /// </summary>
      public bool ValidateSignature( string properties, string publicKey, out string errorMessage )
      {
         errorMessage = QlmLicense.RefusedMessage;
         return false;
      }

      public void Deserialize( string properties )
      {
      }
   }

   /// <summary>
   /// The licence of this computer: there is none, and none can be had.
   /// </summary>
   public class QlmLicense
   {
      internal const string RefusedMessage = "No licence can be validated: the licence library is not available.";

      public string SdkLicense { get; set; }
      public bool ValidateOnServer { get; set; }
      public string DefaultWebServiceUrl { get; set; }
      public string RsaPublicKey { get; set; }
      public string StoreKeysCommonDataFolder { get; set; } = "QLM";

      /// <summary>0: no product is licensed.</summary>
      public int ProductID
      {
         get { return 0; }
      }

      public int NumberOfLicenses
      {
         get { return 0; }
      }

      public bool IsValid()
      {
         return false;
      }

      /// <summary>
      /// A refused licence: the key is invalid, and so also invalid for any upgrade date; it is
      /// never possibly valid.
      /// </summary>
      public ELicenseStatus GetStatus()
      {
         return ELicenseStatus.EKeyInvalid | ELicenseStatus.InvalidForUpgradeDate;
      }

      /// <summary>No features are licensed.</summary>
      public int GetFeatures( int featureSet )
      {
         return 0;
      }

      public bool ValidateSignature( string xml, string publicKey, out string errorMessage )
      {
         errorMessage = RefusedMessage;
         return false;
      }

      public ILicenseInfo ReadLicenseXml( string xml, string computerKey, out string errorMessage )
      {
         errorMessage = RefusedMessage;
         return null;
      }

      /// <summary>No keys are stored.</summary>
      public bool ReadKeys( ref string activationKey, ref string computerKey )
      {
         return false;
      }

      public ILicenseInfo GetLicenseInfo( string webServiceUrl, string activationKey, bool includeData, out string licenseDataXml, out string response )
      {
         throw new QlmException( RefusedMessage );
      }

      public string GetProductProperties( string webServiceUrl, string activationKey, out string response )
      {
         response = RefusedMessage;
         return null;
      }

      /// <summary>
      /// Nothing is stored for a computer that has no licence.
      /// </summary>
      public void StoreCookie( string value, string cookieName, int cookieId, out bool stored, out string error, out string response )
      {
         stored = false;
         error = RefusedMessage;
         response = null;
      }

      public bool ReadCookie( string cookieName, int cookieId, out string value )
      {
         value = null;
         return false;
      }

      public void DeleteCookie( string cookieName )
      {
      }
   }
}

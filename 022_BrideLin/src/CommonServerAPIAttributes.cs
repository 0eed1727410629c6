/*
 * Declares attributes for classes and properties that only hold the values their constructors
 * receive and have no behavior of their own. Whatever code reads them through reflection decides
 * what they mean.
 */
namespace BrideLin
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Allowed on a class or a property. Its setters are private, so whichever constructor is used
    /// fixes all three flags.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class AuditableAttribute : Attribute
    {
        /// <summary>
        /// Both OnlyIf flags stay false.
        /// </summary>
        public AuditableAttribute(bool auditable)
        {
            Auditable = auditable;
            OnlyIfNotStandardSuccess = false;
            OnlyIfSuccess = false;
        }

        /// <summary>
        /// OnlyIfSuccess stays false; only the three-argument form can set it.
        /// </summary>
        public AuditableAttribute(bool auditable, bool onlyIfNotStandardSuccess)
        {
            Auditable = auditable;
            OnlyIfNotStandardSuccess = onlyIfNotStandardSuccess;
            OnlyIfSuccess = false;
        }

        public AuditableAttribute(bool auditable, bool onlyIfNotStandardSuccess, bool onlyIfSuccess)
        {
            Auditable = auditable;
            OnlyIfNotStandardSuccess = onlyIfNotStandardSuccess;
            OnlyIfSuccess = onlyIfSuccess;
        }

        public bool Auditable
        {
            get;
            private set;
        }

        public bool OnlyIfNotStandardSuccess
        {
            get;
            private set;
        }

        public bool OnlyIfSuccess
        {
            get;
            private set;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExpectedDateTimeKindAttribute : Attribute
    {
        /// <summary>
        /// With no argument, the expected kind is DateTimeKind.Unspecified.
        /// </summary>
        public ExpectedDateTimeKindAttribute(DateTimeKind dateTimeKind = DateTimeKind.Unspecified)
        {
            DateTimeKind = dateTimeKind;
        }

        public DateTimeKind DateTimeKind { get; }
    }

    /// <summary>
    /// Carries no data; only its presence on a property matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DoesNotReferenceDomainObjectAttribute : Attribute
    {
    }

    /// <summary>
    /// Place on a command class that does not work correctly remotely.
    /// </summary>
    public class DoesNotWorkRemotelyAttribute : Attribute
    {
    }
}

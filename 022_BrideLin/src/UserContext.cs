/*
 * Immutable description of the caller: name, user type, authentication type, purpose, IP address,
 * optional task ID and scheduled flag. Type checks are exposed as booleans over the stored enums.
 * A plain string converts to a standard user, and AsSystemAdmin produces an elevated copy instead
 * of changing the current one.
 */
using System.Net;

namespace BrideLin
{
    public class UserContext
    {
        private readonly string _name;
        private readonly UserType _userType;
        private readonly UserAuthenticationType _authenticationType;
        private readonly IPAddress _ipAddress;
        private readonly UserAuthPurpose _purpose;
        private readonly int? _taskId;
        private readonly bool _isScheduled;

        /// <summary>
        /// Parameter order differs from field order: purpose comes before ipAddress.
        /// </summary>
        public UserContext(string name, UserType type, UserAuthenticationType authenticationType, UserAuthPurpose purpose, IPAddress ipAddress, int? taskId = null, bool isScheduled = false)
        {
            _name = name;
            _userType = type;
            _authenticationType = authenticationType;
            _ipAddress = ipAddress;
            _purpose = purpose;
            _taskId = taskId;
            _isScheduled = isScheduled;
        }

        public string Name { get { return _name; } }
        /// <summary>
        /// Each flag compares the one stored user type, so at most one of the system administrator,
        /// anonymous and compute agent flags is true.
        /// </summary>
        public bool IsSystemAdministrator { get { return _userType == UserType.SystemAdministrator; } }
        public bool IsAnonymous { get { return _userType == UserType.Anonymous; } }
        public bool IsComputeAgent { get { return _userType == UserType.ComputeAgent; } }
        public bool IsIdentityProviderAuthenticated { get { return _authenticationType == UserAuthenticationType.IdentityProvider; } }
        public IPAddress IPAddress { get { return _ipAddress; } }
        public UserAuthPurpose Purpose { get { return _purpose; } }
        public int? TaskId { get { return _taskId; } }
        public bool IsScheduled { get { return _isScheduled; } }




        /// <summary>
        ///  Do not care about the auth stuff for these Qs/Cs
        /// </summary>
        public static implicit operator UserContext(string s) => new UserContext(s, UserType.Standard, UserAuthenticationType.Standard, UserAuthPurpose.Any, IPAddress.None);

        /// <summary>
        /// Copies every field except the user type, which becomes SystemAdministrator; the original
        /// instance is unchanged.
        /// </summary>
        public UserContext AsSystemAdmin()
	    { 
            return new UserContext(_name, UserType.SystemAdministrator, _authenticationType, _purpose, _ipAddress, _taskId, _isScheduled);
	    }
    }
}

using System.Security.Claims;
using System.Security.Principal;

namespace BrideLin;

/// <summary>
/// Restricts what an authenticated token may be used for; Any allows every purpose. ApiToken and
/// WebInterface are the purposes a personal access token is exchanged for by the desktop program.
/// </summary>
public enum UserAuthPurpose { None, Any, GetExperimentRunRequest, RunExperiment, UploadPlan, PublicAPI, Query, ApiToken, WebInterface };
public enum UserAuthenticationType { Standard, IdentityProvider };

/// <summary>
/// ComputeAgent is the account used by compute workers.
/// </summary>
public enum UserType { Standard, SystemAdministrator, ComputeAgent, Anonymous };

/*
 * Per-tenant login info; leaving out userId passes null to GetLoginInfo.
 */
namespace BrideLin;
public interface IBradeLorUserLoginInfoStore
{
	UserLoginInfo[] GetLoginInfo(string tenantName, string userId = null);
	void SetLoginInfo(string tenantName, UserLoginInfo[] usersAndLoginInfos);
}

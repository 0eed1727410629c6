/*
 * Sends one email asynchronously; the task yields a bool.
 */
using System.Threading.Tasks;

namespace BrideLin;
public interface ISMTPEmailService
{
    Task<bool> SendEmailAsync(string to, string subject, string message);
}

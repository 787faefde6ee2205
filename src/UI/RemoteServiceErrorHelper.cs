/*
 * Classifies an exception by walking it and its InnerException chain, then turns it into a user
 * message. A timeout is checked first, then an unavailable service, and otherwise the exception's
 * own message is used.
 */
using System.Net.Sockets;
using Polly.Timeout;
using Volo.Abp.Http.Client;

namespace Oblalix.Web.UI;

/// <summary>
/// 区分远程服务不可用、超时与其他失败，并给出面向用户的提示
/// </summary>
public static class RemoteServiceErrorHelper
{
    /// <summary>
    /// 502/503/504, or a connection that was refused or could not be made, anywhere in the chain.
    /// </summary>
    public static bool IsServiceUnavailable(Exception ex) => Chain(ex).Any(e => e switch
    {
        AbpRemoteCallException remote => remote.HttpStatusCode is 502 or 503 or 504,
        HttpRequestException http => http.HttpRequestError == HttpRequestError.ConnectionError,
        SocketException => true,
        _ => false
    });

    /// <summary>
    /// HttpClient reports its own timeout as TaskCanceledException, so any cancellation anywhere in
    /// the chain counts as a timeout here.
    /// </summary>
    public static bool IsTimeout(Exception ex) =>
        Chain(ex).Any(e => e is TimeoutException or TimeoutRejectedException or TaskCanceledException);

    public static string GetFriendlyMessage(Exception ex)
    {
        // Because the timeout check comes first, a chain holding both a timeout and a 503 gets the
        // timeout message.
        if (IsTimeout(ex))
        {
            return "服务响应超时，请稍后重试。";
        }

        return IsServiceUnavailable(ex) ? "后端服务暂时不可用（可能正在重启或维护），请稍后重试。" : ex.Message;
    }

    /// <summary>
    /// Yields lazily from the outermost exception inward; a null start yields nothing.
    /// </summary>
    private static IEnumerable<Exception> Chain(Exception? ex)
    {
        for (; ex != null; ex = ex.InnerException)
        {
            yield return ex;
        }
    }
}

/*
 * Checks the shared page helpers through the sample list and record pages. It covers the message
 * the try-catch wrapper shows for each kind of failure, the redirect to login on 401 and rethrow.
 * It also covers reentrant loading, one-time auxiliary loads keyed by name, behaviour under a
 * non-interactive renderer, and the file, download and query-string helpers.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using Polly.Timeout;
using Volo.Abp;
using Volo.Abp.Authorization;
using Volo.Abp.Http.Client;
using Volo.Abp.Validation;

namespace Oblalix.Web.UI.Tests;

public class PageHelperTests : UiTestContext
{
    /// <summary>
    /// Builds a remote-call failure that carries an HTTP status and an optional server message.
    /// </summary>
    private static AbpRemoteCallException Remote(int status, string? message = null) =>
        new(new RemoteServiceErrorInfo { Message = message }) { HttpStatusCode = status };

    /// <summary>
    /// These are the expected texts for each failure. 403, 400 and 500 show the server message
    /// unless it is blank; 404 and 501 ignore it; 503 and a refused connection share one message.
    /// Other statuses prefix the message, and an unknown exception shows its outer and inner
    /// messages together.
    /// </summary>
    public static TheoryData<string, Exception> Failures => new()
    {
        { "A~B", new AbpValidationException("x", [new ValidationResult("A"), new ValidationResult("B")]) },
        { "friendly", new UserFriendlyException("friendly") },
        { "biz", new BusinessException(message: "biz") },
        { "服务长时间没反应,请求取消!", new TimeoutRejectedException() },
        { "功能未授权x", new AbpAuthorizationException("x") },
        { "没有访问接口的权限!", Remote(403) },
        { "m403", Remote(403, "m403") },
        { "输入参数无效!", Remote(400, " ") },
        { "m400", Remote(400, "m400") },
        { "远程服务无法访问!", Remote(404, "ignored") },
        { "远程服务异常!", Remote(500) },
        { "m500", Remote(500, "m500") },
        { "远程服务异常", Remote(501, "ignored") },
        { "后端服务暂时不可用（可能正在重启或维护），请稍后重试。", Remote(503) },
        { "远程服务访问~teapot", Remote(418, "teapot") },
        { "后端服务暂时不可用（可能正在重启或维护），请稍后重试。", new HttpRequestException(HttpRequestError.ConnectionError, "refused") },
        { "服务响应超时，请稍后重试。", new TaskCanceledException("slow") },
        { "异常 : outerinner", new InvalidOperationException("outer", new Exception("inner")) },
    };

    [Theory]
    [MemberData(nameof(Failures))]
    public async Task TryCatch_ShowsTheMessageOfEachKind(string expected, Exception failure)
    {
        var page = RenderPage(8);
        await page.InvokeAsync(() => page.Instance.Try(() => throw failure));
        Container.WaitForAssertion(() => Assert.Contains(expected, Shown));
        // Loading is reset whatever the failure.
        Assert.False(page.Instance.Loading);
    }

    [Fact]
    public async Task TryCatch_Remote401GoesToLoginAndRethrowLeavesDisplayToCaller()
    {
        var page = RenderPage(8);
        await page.InvokeAsync(() => page.Instance.Try(() => throw Remote(401)));
        // A 401 sends the browser to login, with the current page escaped as returnUrl.
        Assert.Equal("http://localhost/account/login?returnUrl=http%3A%2F%2Flocalhost%2Fitems%3Fsize%3D8%26index%3D1", Get<NavigationManager>().Uri);

        // With rethrow, the exception reaches the caller and nothing is shown.
        await Assert.ThrowsAsync<UserFriendlyException>(() => page.InvokeAsync(() => page.Instance.Try(() => throw new UserFriendlyException("up"), rethrow: true)));
        Assert.DoesNotContain("up", Shown);
        Assert.False(page.Instance.Loading);
    }

    [Fact]
    public async Task Loading_ForcedDuringLoadRunsOnceMoreAfterIt_UnforcedIsDropped()
    {
        var page = RenderPage(8);
        var runs = 0;
        Func<Task> load = null!;
        load = async () =>
        {
            // Only the first run reenters: the two forced loads during it collapse into a single
            // extra run and the unforced one is dropped, giving 2 runs.
            if (++runs == 1)
            {
                await page.Instance.Load(load, force: true);
                await page.Instance.Load(load, force: true);
                await page.Instance.Load(load, force: false);
            }
        };

        await page.InvokeAsync(() => page.Instance.Load(load, force: false));
        Assert.Equal(2, runs);

        await page.InvokeAsync(async () =>
        {
            // Aux runs a callback once per key, so the second call with k adds nothing and runs
            // reaches 3.
            await page.Instance.Aux("k", () => { runs++; return Task.CompletedTask; });
            await page.Instance.Aux("k", () => { runs++; return Task.CompletedTask; });
        });
        Assert.Equal(3, runs);
    }

    [Fact]
    public async Task NotInteractive_RecordDoesNotLoadAndAuxKeysAreNotUsedUp()
    {
        // A static, non-interactive renderer replaces the host's interactive server setting.
        SetRendererInfo(new RendererInfo("Static", false));
        var page = RenderPage(8);
        var record = Render<TestRecordPage>();
        var runs = 0;
        await page.InvokeAsync(() => page.Instance.Aux("k", () => { runs++; return Task.CompletedTask; }));

        Assert.Equal(0, record.Instance.Loads);
        Assert.Equal(0, runs);
    }

    [Fact]
    public async Task RecordPage_LoadsOnceTitlesAndSavesThroughTryCatch()
    {
        var page = Render<TestRecordPage>();

        page.WaitForAssertion(() => Assert.Equal("R1", page.Find("#record").TextContent));
        Assert.Equal(1, page.Instance.Loads);
        // The title comes out as the page's own part, a dash and the AppTitle set in the test
        // host.
        Assert.Equal("Sub-AppTitle", page.Instance.Title);

        await page.InvokeAsync(() => page.Instance.Save(() => throw new UserFriendlyException("保存被拒绝")));
        Assert.Contains("保存被拒绝", Shown);
    }

    [Fact]
    public async Task FilesAndNavigationHelpers()
    {
        var page = RenderPage(8);

        await page.InvokeAsync(() => page.Instance.Save("a.xlsx", [1, 2, 3]));
        // The bytes go to saveAsFile as base64.
        Assert.Equal(["a.xlsx", "AQID"], JSInterop.VerifyInvoke("saveAsFile").Arguments);

        await page.InvokeAsync(() => page.Instance.Download("/f/1"));
        await page.InvokeAsync(() => page.Instance.Download("HTTPS://cdn/f/2"));
        var downloads = JSInterop.VerifyInvoke("triggerFileDownload", 2);
        // A relative path is prefixed with App:GatewayUrl, while an absolute URL passes unchanged
        // whatever the case of its scheme.
        Assert.Equal("http://gw/f/1", downloads[0].Arguments[1]);
        Assert.Equal("HTTPS://cdn/f/2", downloads[1].Arguments[1]);

        const string url = "http://x/p?A=1&b=x+y%20z&flag&a=2";
        // Names match regardless of case, and the first of A and a wins. Plus and %20 decode to
        // spaces, a bare flag gives an empty string, and a missing name or a missing query gives
        // null.
        Assert.Equal("1", TestListPage.Query(url, "a"));
        Assert.Equal("x y z", TestListPage.Query(url, "B"));
        Assert.Equal("", TestListPage.Query(url, "flag"));
        Assert.Null(TestListPage.Query(url, "missing"));
        Assert.Null(TestListPage.Query("http://x/p", "a"));

        page.Instance.Go("/other");
        Assert.Equal("http://localhost/other", Get<NavigationManager>().Uri);
    }
}

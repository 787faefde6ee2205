/*
 * Option object for feedback drawers and modals. It carries an edit flag, the master data being
 * edited, up to two extra values and the button captions. The shorter generic forms reuse a type
 * argument for the unused slots.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;

namespace Oblalix.Web.UI;

public class ExpandInputOption<T,T1,T2> : IFeedbackDrawerOption, IMasterDataProvider where T: class
{
    public bool IsEdit { get; set; }
    public T? MasterData { get; set; }
    /// <summary>
    /// Exposes the typed master data as an object, so validation can read it without knowing T.
    /// </summary>
    object? IMasterDataProvider.MasterData => MasterData;
    public T1? ExtraData1 { get; set; }
    public T2? ExtraData2 { get; set; }
    public string OkText { get; set; } = "确定";
    public string CancelText { get; set; } = "取消";
}

public class ExpandInputOption<T>: ExpandInputOption<T,T,T> where T:class
{

}

public class ExpandInputOption<T,T1>: ExpandInputOption<T,T1,T1> where T:class
{

}

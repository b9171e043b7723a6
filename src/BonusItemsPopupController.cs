/*
 * Shows the user's bonuses in a paged NGUI table. On Start it builds display items from the
 * session's obtained bonuses followed by its available ones, splits them into pages of PageSize
 * rows, and reveals the navigation bar only when there is more than one page. The navigation
 * methods move a 1-based page index and call ChangePage, which destroys the previous rows and
 * instantiates one Row prefab per item under the matching Rows slot. The last cell of each row
 * shows progress for an obtained bonus, an in-app entry for a bonus with popup settings in the
 * session, or a web link otherwise.
 */
using System.Collections.Generic;
using Core.Server;
using Core.Server.Entity;
using Core.Server.Response.User;
using UnitySlot;
using System;
using UnityEngine;

/// <summary>
/// Flattened copy of a Bonus for one table row. Percentage comes from the bonus's Progress, and
/// IsObtained records which session list the bonus came from.
/// </summary>
public class BonusItem
{
    public BonusItem(Bonus bonus, bool isObtained)
    {
        SysName = bonus.SysName;
        Name = bonus.Name;
        Sum = bonus.Sum;
        FinishDate = bonus.Date;
        MinDeposit = bonus.MinDepSum;
        MaxDeposit = bonus.MaxDepSum;
        Percentage = bonus.Progress;
        Link = bonus.Link;
        IsObtained = isObtained;
    }

    public string SysName { get; set; }
    public string Name { get; set; }
    public double? Sum { get; set; }
    public long? FinishDate { get; set; }
    public string MinDeposit { get; set; }
    public string MaxDeposit { get; set; }
    public double? Percentage { get; set; }
    public string Link { get; set; }
    public bool IsObtained { get; set; }

    public override string ToString()
    {
        return string.Format("Name: {0}, Sum: {1}, FinishDate: {2}, MinDeposit: {3}, MaxDeposit: {4}, Percentage: {5}, Link: {6}, IsObtained: {7}, SysName: {8} ", Name, Sum, FinishDate, MinDeposit, MaxDeposit, Percentage, Link, IsObtained, SysName);
    }
}

public class BonusItemsPopupController : MonoBehaviour
{

    // Amount of rows on each popup page
    private const int PageSize = 4;
    /// <summary>
    /// 1-based; Pages is indexed with CurrentPage - 1.
    /// </summary>
    private int CurrentPage = 1;
    private int TotalPages;

    // List of pages. Each page has its own list of bonues
    private List<List<BonusItem>> Pages = new List<List<BonusItem>>();

    // GameObjects
    public List<Transform> Rows;
    public GameObject Row;
    public GameObject Navigation;
    public GameObject BonusesContainer;


    // Items container
    List<UIWidget> ItemsList = new List<UIWidget>();

    void Start()
    {
        List<BonusItem> bonusItems = this.GetBonusItems();

        // With no bonuses, no pages are built and ChangePage is never called.
        if (bonusItems.Count > 0)
        {

            // Calculate total pages count
            TotalPages = (int)Math.Ceiling((float)bonusItems.Count / PageSize);

            // Split bonus items to such chanks that equal to PageSize
            for (int i = 0; i < bonusItems.Count; i += PageSize)
            {
                // The last chunk can be shorter: with 9 items, i = 8 takes Min(4, 1) = 1 item.
                Pages.Add(bonusItems.GetRange(i, Math.Min(PageSize, bonusItems.Count - i)));
            }

            // If total pages more than 1, show navigation and current\total pages
            if (TotalPages > 1)
            {
                Navigation.SetActive(true);
                Navigation.transform.Find("TotalPages").GetComponent<UILabel>().text = TotalPages.ToString();
            }

            // Change page to the current page
            ChangePage();
        }
    }

    private List<BonusItem> GetBonusItems()
    {
        List<BonusItem> bonuses = new List<BonusItem>();

        BonusData UserBonuses = SessionData.Instance.UserBonuses;
        // Obtained bonuses are added first, so they fill the earliest pages.
        foreach (Bonus bonus in UserBonuses.ObtainedBonuses)
            bonuses.Add(new BonusItem(bonus, true));

        foreach (Bonus bonus in UserBonuses.AvailableBonuses)
            bonuses.Add(new BonusItem(bonus, false));

        return bonuses;
    }

    private void FillRows(List<BonusItem> items)
    {
        UIWidget widget;
        GameObject Item;

        int RowNumber = 0;
        foreach (BonusItem item in items)
        {
            // The row index follows item order, so Rows needs at least as many slots as the
            // largest page, PageSize.
            Item = NGUITools.AddChild(Rows[RowNumber].gameObject, Row);

            widget = Item.GetComponent<UIWidget>();
            widget.SetAnchor(Rows[RowNumber]);

            ItemsList.Add(widget);
            UILabel Cell1 = Item.transform.Find("Cell1").GetComponent<UILabel>();
            UILabel Cell2 = Item.transform.Find("Cell2").GetComponent<UILabel>();
            UILabel Cell3 = Item.transform.Find("Cell3").GetComponent<UILabel>();
            UILabel Cell4 = Item.transform.Find("Cell4").GetComponent<UILabel>();
            UILabel Cell5 = Item.transform.Find("Cell5").GetComponent<UILabel>();
            Transform MoreInfo = Item.transform.Find("Cell6");

            Cell1.text = item.Name;

            if (item.Sum.HasValue)
            {
                String BonusSum = StringUtil.FormatMoney(item.Sum.Value, true);
                // An asterisk marks a sum whose bonus carries no progress value.
                Cell2.text = item.Percentage.HasValue ? BonusSum : BonusSum + "*";
            }
            else 
            {
                Cell2.text = string.Empty;
            }

            Cell3.text = item.FinishDate.HasValue ? DateUtil.UnixTimestampToDate(item.FinishDate.Value, "dd.MM.yyyy", false) : string.Empty;
            Cell4.text = (item.MinDeposit != null) ? StringUtil.FormatMoney(item.MinDeposit, true) : string.Empty;
            Cell5.text = (item.MaxDeposit != null) ? StringUtil.FormatMoney(item.MaxDeposit, true) : string.Empty;

            // Obtained bonuses need a Progress value, because Nullable.Value throws when it is
            // missing.
            if (item.IsObtained)
            {
                MoreInfo.gameObject.transform.Find("Percentage").GetComponent<UILabel>().text = item.Percentage.Value + "%";
                MoreInfo.gameObject.transform.Find("Percentage").gameObject.SetActive(true);
            }
            else if (SessionData.Instance.BonusPopups.ContainsKey(item.SysName))
            {
                // The bonus has popup settings in the session, so the button label carries its
                // system name instead of a URL.
                MoreInfo.gameObject.transform.Find("BurzhLinkText").GetComponent<UILabel>().text = Constants.BonusGetInformation;
                MoreInfo.gameObject.transform.Find("BurzhLinkText").gameObject.SetActive(true);
                MoreInfo.gameObject.transform.Find("BurzhLinkButton").GetComponent<UILabel>().text = item.SysName;
                MoreInfo.gameObject.transform.Find("BurzhLinkButton").gameObject.SetActive(true);
            }
            else
            {
                // Fallback web link: the bonus's relative Link is joined to the session's current
                // domain, and the response is only logged.
                MoreInfo.gameObject.transform.Find("Link").GetComponent<UILabel>().text = Constants.BonusMoreInformation;
                MoreInfo.gameObject.transform.Find("Link").GetComponent<OpenUrlController>().url = SessionData.Instance.CurrentDomain + item.Link;
                MoreInfo.gameObject.transform.Find("Link").GetComponent<OpenUrlController>().callback = OpenUrlResponse;
                MoreInfo.gameObject.transform.Find("Link").gameObject.SetActive(true);
            }

            RowNumber++;
        }
    }

    public void NextPage()
    {
        // Moves only while a later page exists, so NextPage never goes past TotalPages.
        if (CurrentPage < TotalPages)
        {
            CurrentPage++;
            ChangePage();
        }
    }

    public void PreviousPage()
    {
        if (CurrentPage > 1)
        {
            CurrentPage--;
            ChangePage();
        }
    }

    public void FirstPage()
    {
        // Redraws only when the page actually changes.
        if (CurrentPage != 1)
        {
            CurrentPage = 1;
            ChangePage();
        }
    }

    public void LastPage()
    {
        if (CurrentPage != TotalPages)
        {
            CurrentPage = TotalPages;
            ChangePage();
        }
    }

    private void ChangePage()
    {
        for (int i = 0; i < Rows.Count; i++)
        {
            // Destroying the previous page's row instances first keeps rows from stacking up when
            // the new page is filled.
            NGUITools.DestroyChildren(Rows[i]);
        }
        // ItemsList tracks only the widgets of the page on screen.
        ItemsList.Clear();

        // This label is set even when Navigation was not activated because there is a single page.
        Navigation.transform.Find("CurrentPage").GetComponent<UILabel>().text = CurrentPage.ToString();

        FillRows(Pages[CurrentPage - 1]);
    }

    private void OpenUrlResponse(string response)
    {
        LogUtil.D("Bonus info web page => " + response);
    }

}

/*
 * Keeps one shared helper, created on first use of Instance, that answers bonus lookups. It
 * searches its own bonus list by system name, and looks up popup settings keyed by system name in
 * the session's BonusPopups dictionary. The session reference is taken once, in the constructor.
 */
using System;
using System.Collections.Generic;
using Core.Server;
using Core.Server.Entity;
using Core.Server.Response.User;


public class BonusDataHelper
{
    private SessionData session;
    private List<Bonus> availableBonusList;

    public BonusDataHelper()
    {
        session = SessionData.Instance;
        availableBonusList = new List<Bonus>();
    }

    private static BonusDataHelper _instance;
    public static BonusDataHelper Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BonusDataHelper();
            }
            return _instance;
        }
    }

    public Bonus FindBySysName(string name)
    {
        Bonus bonus = null;
        if (availableBonusList != null)
        {
            // Returns the first bonus whose SysName matches exactly (case-sensitive), or null when
            // none does.
            bonus = availableBonusList.Find(x => x.SysName.Equals(name));
        }
        return bonus;
    }

    public bool IsUserHasBonus(string name)
    {
        return FindBySysName(name) != null;
    }

    
    /// <summary>
    /// Returns the live list rather than a copy, so ClearAvailableBonuses also empties the list
    /// that earlier callers hold.
    /// </summary>
    public List<Bonus> GetAvailableBonuses()
    {
        return availableBonusList;
    }

    public void ClearAvailableBonuses()
    {
        availableBonusList.Clear();
    }

    
    public BonusInfo GetBonusInfo(string sysName)
    {
        // A missing key yields a fresh default BonusInfo rather than null, with zero interval and
        // no image paths.
        return session.BonusPopups != null && session.BonusPopups.ContainsKey(sysName) ? session.BonusPopups[sysName] : new BonusInfo();
    }

    public bool IsBonusNameExist(string sysName)
    {
        return session.BonusPopups != null && session.BonusPopups.ContainsKey(sysName);
    }

    public void ClearBonusInfoDict()
    {
        session.BonusPopups.Clear();
    }
}

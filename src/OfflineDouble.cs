using System;
using System.Collections.Generic;
using System.Linq;
using Core.Server.Response.Game;
using Newtonsoft.Json;
using UnitySlot;
using Random = System.Random;

// ################################################################################################################

public static class OfflineDouble
{
    /// <summary>
    /// Each call deserializes this text into a new object, and FCD then overwrites its cards and
    /// win.
    /// </summary>
    static string Template;
    static Random rnd;

    public static int cdc;
    public static int csdc;

    static int jCard;
    static int aCard;
    static int tCard;


    // ############################################################################################################
    // ############################################################################################################

    static OfflineDouble ()
    {
        Template = "{\"data\":{\"cards\":[8,19,26,39,30],\"win\":1,\"balance\":\"0\",\"level\":{\"exp\":0,\"progress\":0,\"points\":\"0\",\"current_level\":{\"level\":0,\"sysname\":\"start\",\"name\":\"Начальный\",\"max_exp\":10,\"min_exp\":0,\"min_bet\":1,\"max_bet\":500,\"bonus\":0},\"next_level\":{\"level\":1,\"sysname\":\"bronze\",\"name\":\"Бронза\"}},\"bonus\":{\"bonuses_count\":0,\"sum\":0,\"currency\":\"RUB\",\"sysname\":\"stub\",\"title\":\"Бонус\",\"progress\":0}},\"ttl\":0,\"state\":200}";

        jCard = 54;
        aCard = 14;
        tCard = 2;

        rnd = new Random();
    }


    // ############################################################################################################
    // ############################################################################################################

    public static FiveCardsDoubleResponse FCD (int sssci)
        // play five cards double
    {
        // The draw runs 1..100: 50% a lower rank, 40% a higher rank, 10% the same rank. GDC must
        // have run first: csdc is 0 until then, and Next(2, 0) would throw.
        int ss = GOC (50,40, csdc);
        var result = JsonConvert.DeserializeObject<Core.Server.Response.JsonDataResponse <FiveCardsDoubleResponse>> (Template, ServerHelper.jsonSettings);
        // Ties count as a win. csdc here is still the value left by the previous GDC call.
        result.Data.Win = csdc > ss ? 0 : 1;

        // GDC replaces csdc and cdc after the win is fixed, so PDC reads the new values.
        int newCard = GDC ();
        // Index 0 holds newCard. sc goes to position sssci, which must be 1..4 for it to appear.
        result.Data.Cards = PDC (result.Data.IsWin, newCard, ss, sssci);
        return result.Data;
    }

    public static bool RBD ()
        // random bool double (50%)
    {
        // Next excludes its upper bound, so values are 1..100 and exactly half exceed 50.
        return rnd.Next (1, 101) > 50;
    }

    public static List<int> PDC (bool win, int newCard, int sc, int sci)
        // prepare cards for double
    {
        // The true flag makes PCS re-roll the suit until the chosen card differs from cdc.
        sc = PCS (sc, true);

        int cc = csdc;
        // One rank above cc, capped at aCard.
        int cc2 = cc != aCard ? cc + 1 : cc;

        int[] cs = new int[5];
        if (win)
        {
            cs[0] = GCWCD (cs, sc, 2, cc);
            cs[1] = GCWCD (cs, sc, cc2, aCard);
            cs[2] = GCWCD (cs, sc, 2, aCard);
        }

        else if (cc <= 5)
        {
            cs[0] = GCWCD (cs, sc, 2, cc -1);
            cs[1] = GCWCD (cs, sc, 2, aCard);
            cs[2] = GCWCD (cs, sc, cc2, aCard);
        }

        else if (cc > 5 && cc <= 8)
        {
            cs[0] = GCWCD (cs, sc, 2, cc);
            cs[1] = GCWCD (cs, sc, cc2, aCard);
            cs[2] = GCWCD (cs, sc, cc2, aCard);
        }

        else if (cc >= 9)
        {
            cs[0] = GCWCD (cs, sc, 2, cc -1);
            cs[1] = GCWCD (cs, sc, 2, cc);
            // No rank exceeds aCard, so jCard stands in for the higher card.
            cs[2] = cc == aCard ? jCard : GCWCD (cs, sc, cc2, aCard);
        }

        var cards = new List <int> ();
        cards.Add (newCard);
        int b = 0;
        for (int i = 1; i < 5; i ++)
        {
            if (i == sci)
            {
                cards.Add (sc);
                continue;
            }
            cards.Add (cs[b]);
            b ++;
        }

        return cards;
    }

    public static int PCS (int c, bool cwd = false)
        // prepare card suit
    {
        // jCard is returned unchanged. Otherwise the suit adds 0, 13, 26 or 39; for example, 5
        // with suit 2 gives 31.
        if (c != jCard)
        {
            int suit = rnd.Next (0, 4);
            int nc = suit == 0 ? c : c + suit * 13;
            if (cwd && nc == cdc)
            {
                nc = PCS (c, cwd);
            }

            return nc;
        }
        return jCard;
    }

    public static int GDC ()
        // generate double card
    {
        int cwOS = rnd.Next (1, 101);
        // 5% rank 2, 65% ranks 3..8, 30% ranks 9..aCard.
        if (cwOS <= 5)
        {
            csdc = 2;
        }
        else csdc = cwOS > 5 && cwOS <= 70 ? rnd.Next (3, 9) : rnd.Next (9, aCard + 1);
        // cdc keeps the suited card; csdc keeps only the rank.
        cdc = PCS (csdc);
        return cdc;
    }

    public static int GOC (int lp, int wp, int cccdc)
        // generate other cards
    {
        int cwOS = rnd.Next (1, 101);

        if (cwOS <= lp)
        {
            // Next(2, 2) would return 2 anyway; the tie is made explicit here.
            if (cccdc == tCard) return cccdc;
            return rnd.Next (2, cccdc);
        }

        if (cwOS > lp && cwOS <= lp + wp)
        {
            if (cccdc == aCard) return jCard;
            return rnd.Next (cccdc + 1, aCard + 1);
        }

        return cccdc;
    }

    public static int GCWCD (int[] gcs, int ssc, int sstc = 2, int eeenc = 14)
        // generate card where consistent with double card
    {
        var var = rnd.Next (sstc, eeenc + 1);
        var c = PCS (var);
        // This keeps redrawing until the card is unused, so the range must still hold a free card.
        while (gcs.Contains (c) || c == ssc || c == cdc)
        {
            var = rnd.Next (sstc, eeenc + 1);
            c = PCS (var);
        }
        return c;
    }

}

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
    /// Each call deserializes this text into a new object, and PlayFiveCardsDouble then overwrites
    /// its cards and win.
    /// </summary>
    static string Template;
    static Random rnd;

    public static int doubleCard;
    public static int doubleCardRank;

    static int jokerCard;
    static int aceCard;
    static int twoCard;


    // ############################################################################################################
    // ############################################################################################################

    static OfflineDouble ()
    {
        Template = "{\"data\":{\"cards\":[8,19,26,39,30],\"win\":1,\"balance\":\"0\",\"level\":{\"exp\":0,\"progress\":0,\"points\":\"0\",\"current_level\":{\"level\":0,\"sysname\":\"start\",\"name\":\"Начальный\",\"max_exp\":10,\"min_exp\":0,\"min_bet\":1,\"max_bet\":500,\"bonus\":0},\"next_level\":{\"level\":1,\"sysname\":\"bronze\",\"name\":\"Бронза\"}},\"bonus\":{\"bonuses_count\":0,\"sum\":0,\"currency\":\"RUB\",\"sysname\":\"stub\",\"title\":\"Бонус\",\"progress\":0}},\"ttl\":0,\"state\":200}";

        jokerCard = 54;
        aceCard = 14;
        twoCard = 2;

        rnd = new Random();
    }


    // ############################################################################################################
    // ############################################################################################################

    public static FiveCardsDoubleResponse PlayFiveCardsDouble (int selectedIndex)
    {
        // The draw runs 1..100: 50% a lower rank, 40% a higher rank, 10% the same rank.
        // GenerateDoubleCard must have run first: doubleCardRank is 0 until then, and Next(2, 0)
        // would throw.
        int selectedRank = GenerateOtherCard (50,40, doubleCardRank);
        var result = JsonConvert.DeserializeObject<Core.Server.Response.JsonDataResponse <FiveCardsDoubleResponse>> (Template, ServerHelper.jsonSettings);
        // Ties count as a win. doubleCardRank here is still the value left by the previous
        // GenerateDoubleCard call.
        result.Data.Win = doubleCardRank > selectedRank ? 0 : 1;

        // GenerateDoubleCard replaces doubleCardRank and doubleCard after the win is fixed, so
        // PrepareCardsForDouble reads the new values.
        int newCard = GenerateDoubleCard ();
        // Index 0 holds newCard. The selected card goes to position selectedIndex, which must be
        // 1..4 for it to appear.
        result.Data.Cards = PrepareCardsForDouble (result.Data.IsWin, newCard, selectedRank, selectedIndex);
        return result.Data;
    }

    public static bool RandomBoolDouble ()
    {
        // Next excludes its upper bound, so values are 1..100 and exactly half exceed 50.
        return rnd.Next (1, 101) > 50;
    }

    public static List<int> PrepareCardsForDouble (bool win, int newCard, int selectedCard, int selectedIndex)
    {
        // The true flag makes PrepareCardSuit re-roll the suit until the chosen card differs from
        // doubleCard.
        selectedCard = PrepareCardSuit (selectedCard, true);

        int doubleRank = doubleCardRank;
        // One rank above doubleRank, capped at aceCard.
        int nextRank = doubleRank != aceCard ? doubleRank + 1 : doubleRank;

        int[] otherCards = new int[5];
        if (win)
        {
            otherCards[0] = GenerateUnusedCard (otherCards, selectedCard, twoCard, doubleRank);
            otherCards[1] = GenerateUnusedCard (otherCards, selectedCard, nextRank, aceCard);
            otherCards[2] = GenerateUnusedCard (otherCards, selectedCard, twoCard, aceCard);
        }

        else if (doubleRank <= 5)
        {
            otherCards[0] = GenerateUnusedCard (otherCards, selectedCard, twoCard, doubleRank -1);
            otherCards[1] = GenerateUnusedCard (otherCards, selectedCard, twoCard, aceCard);
            otherCards[2] = GenerateUnusedCard (otherCards, selectedCard, nextRank, aceCard);
        }

        else if (doubleRank > 5 && doubleRank <= 8)
        {
            otherCards[0] = GenerateUnusedCard (otherCards, selectedCard, twoCard, doubleRank);
            otherCards[1] = GenerateUnusedCard (otherCards, selectedCard, nextRank, aceCard);
            otherCards[2] = GenerateUnusedCard (otherCards, selectedCard, nextRank, aceCard);
        }

        else if (doubleRank >= 9)
        {
            otherCards[0] = GenerateUnusedCard (otherCards, selectedCard, twoCard, doubleRank -1);
            otherCards[1] = GenerateUnusedCard (otherCards, selectedCard, twoCard, doubleRank);
            // No rank exceeds aceCard, so jokerCard stands in for the higher card.
            otherCards[2] = doubleRank == aceCard ? jokerCard : GenerateUnusedCard (otherCards, selectedCard, nextRank, aceCard);
        }

        var cards = new List <int> ();
        cards.Add (newCard);
        int otherIndex = 0;
        for (int i = 1; i < 5; i ++)
        {
            if (i == selectedIndex)
            {
                cards.Add (selectedCard);
                continue;
            }
            cards.Add (otherCards[otherIndex]);
            otherIndex ++;
        }

        return cards;
    }

    public static int PrepareCardSuit (int rank, bool differFromDoubleCard = false)
    {
        // jokerCard is returned unchanged. Otherwise the suit adds 0, 13, 26 or 39; for example, 5
        // with suit 2 gives 31.
        if (rank != jokerCard)
        {
            int suit = rnd.Next (0, 4);
            int card = suit == 0 ? rank : rank + suit * 13;
            if (differFromDoubleCard && card == doubleCard)
            {
                card = PrepareCardSuit (rank, differFromDoubleCard);
            }

            return card;
        }
        return jokerCard;
    }

    public static int GenerateDoubleCard ()
    {
        int roll = rnd.Next (1, 101);
        // 5% rank 2, 65% ranks 3..8, 30% ranks 9..aceCard.
        if (roll <= 5)
        {
            doubleCardRank = twoCard;
        }
        else doubleCardRank = roll > 5 && roll <= 70 ? rnd.Next (3, 9) : rnd.Next (9, aceCard + 1);
        // doubleCard keeps the suited card; doubleCardRank keeps only the rank.
        doubleCard = PrepareCardSuit (doubleCardRank);
        return doubleCard;
    }

    public static int GenerateOtherCard (int losePercent, int winPercent, int doubleRank)
    {
        int roll = rnd.Next (1, 101);

        if (roll <= losePercent)
        {
            // Next(2, 2) would return 2 anyway; the tie is made explicit here.
            if (doubleRank == twoCard) return doubleRank;
            return rnd.Next (twoCard, doubleRank);
        }

        if (roll > losePercent && roll <= losePercent + winPercent)
        {
            if (doubleRank == aceCard) return jokerCard;
            return rnd.Next (doubleRank + 1, aceCard + 1);
        }

        return doubleRank;
    }

    public static int GenerateUnusedCard (int[] usedCards, int selectedCard, int fromRank = 2, int toRank = 14)
    {
        var rank = rnd.Next (fromRank, toRank + 1);
        var card = PrepareCardSuit (rank);
        // This keeps redrawing until the card is unused, so the range must still hold a free card.
        while (usedCards.Contains (card) || card == selectedCard || card == doubleCard)
        {
            rank = rnd.Next (fromRank, toRank + 1);
            card = PrepareCardSuit (rank);
        }
        return card;
    }

}

/*
 * Serves offline spin results from text assets bundled under Resources. Init replaces any earlier
 * data with one file of newline-separated JSON fragments for each line value from 1 to 19.
 * GetSpinData picks a random fragment for the requested line value and wraps it in the response
 * template. It then deserializes the result and scales each score by the current bet. For
 * five-card double games it also deals the double card through OfflineDouble.
 */
using System.Collections.Generic;
using Core.Server.Response;
using Core.Server.Response.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnitySlot;

// ################################################################################################################

public static class OfflineModeStorage
{
    static string Template;
    static Dictionary <int, string[]> spinData;
    static System.Random rnd;

    // ############################################################################################################
    // ############################################################################################################

    static OfflineModeStorage ()
    {
        Template = "{\"data\":{%sym%,\"balance\":\"0\",\"level\":{\"exp\":0,\"progress\":0,\"points\":\"0\",\"current_level\":{\"level\":0,\"sysname\":\"start\",\"name\":\"Начальный\",\"max_exp\":8,\"min_exp\":0,\"min_bet\":1,\"max_bet\":500,\"bonus\":0},\"next_level\":{\"level\":1,\"sysname\":\"bronze\",\"name\":\"Бронза\"}},\"bonus\":{\"bonuses_count\":0,\"sum\":0,\"currency\":\"RUB\",\"sysname\":\"stub\",\"title\":\"Бонус\",\"progress\":0}},\"ttl\":0,\"state\":200}";
        rnd = new System.Random ();
        if (spinData == null || spinData.Count == 0)
        {
            spinData = new Dictionary<int, string[]> ();
        }

        LogUtil.D (Template);
    }

    public static void Init (string slotName)
    {
        try
        {
            spinData.Clear ();
            // A -fun suffix is removed, so for example fruits-fun and fruits read the same files.
            slotName = slotName.Contains ("-fun") ? slotName.Replace ("-fun", string.Empty) : slotName;
            for (int i = 1; i < 20; i ++)
            {
                var path = string.Format ("cache/slot/{0}-spins-1-{1}", slotName, i);
                var textAsset = (TextAsset) Resources.Load (path, typeof (TextAsset));
                spinData.Add (i, textAsset.text.Split ('\n'));
            }
        }
        catch
        {
            LogUtil.D ("Load spins failed");
        }
    }

    public static SpinResponse GetSpinData (bool fiveCardDouble, int line)
    {
        SpinResponse result = null;
        // line must be one of the keys Init loaded, 1 to 19.
        var spins = spinData[line];
        if (spins != null && spins.Length > 0)
        {
            var json = spins[rnd.Next (0, spins.Length)];
            // The chosen fragment supplies the data fields that replace %sym% in the template.
            json = Template.Replace ("%sym%", json);
            var response = JsonConvert.DeserializeObject< JsonDataResponse <SpinResponse>> (json, ServerHelper.jsonSettings);
            if (response != null)
            {
                result = response.Data;
            }
            for (int i = 0; i < result.Scores.Count; i ++)
            {
                // Each stored score is multiplied by the current bet, so a score of 3 at a bet of
                // 10 becomes 30.
                result.Scores[i] = result.Scores[i] * GameState.CurrentGame.Bet;
            }
			if (fiveCardDouble)
			{
				// Sets the doubleCardRank and doubleCard that the next PlayFiveCardsDouble call
				// compares against.
				result.CardForDouble = OfflineDouble.GenerateDoubleCard();
			}
        }

        return result;
    }
}

// Stand-in for the Prime31 billing plugin: the store knows the asked products and none of them is bought.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public static class GoogleIAB
    {
        public static string PublicKey { get; private set; }

        public static void init(string publicKey)
        {
            PublicKey = publicKey;
            Debug.Log("[GoogleIAB] init");
        }
    }

    public class IAPProduct
    {
        public string productId;

        public override string ToString()
        {
            return productId;
        }
    }

    public static class IAP
    {
        /// <summary>Answers on the frame loop with one product per Android id; none is purchased.</summary>
        public static void requestProductData(string[] iosProductIdentifiers, string[] androidProductIdentifiers, Action<List<IAPProduct>> completionHandler)
        {
            List<IAPProduct> products = new List<IAPProduct>();
            foreach (string id in androidProductIdentifiers ?? new string[0])
            {
                products.Add(new IAPProduct { productId = id });
            }
            Debug.Log("[IAP] product data for " + products.Count + " products, none purchased");
            Engine.Post(() =>
            {
                if (completionHandler != null)
                {
                    completionHandler(products);
                }
            });
        }
    }
}

// Stand-in for the DevToDev analytics SDK: logs each event it is given; sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace DevToDev
{
    public static class DevToDevSDK
    {
        static string mUserUdid;

        public static string UserUdid
        {
            get { return mUserUdid; }
            set
            {
                mUserUdid = value;
                Debug.Log("DevToDevSDK.UserUdid = " + value);
            }
        }

        // accrualType is the game's AccrualType.
        public static void CurrencyAccrual(int amount, string currencyName, System.Enum accrualType)
        {
            Debug.Log("DevToDevSDK.CurrencyAccrual " + amount + " " + currencyName + " " + accrualType);
        }

        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            Debug.Log("DevToDevSDK.InAppPurchase " + purchaseId + " " + purchaseType + " x" + purchaseAmount + " for " + purchasePrice + " " + purchaseCurrency);
        }

        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, Dictionary<string, int> resources)
        {
            Debug.Log("DevToDevSDK.InAppPurchase " + purchaseId + " " + purchaseType + " x" + purchaseAmount + " for " + Describe(resources));
        }

        public static void InGamePurchase(string purchaseId, string purchaseType, int purchaseAmount, float purchasePrice, string purchaseCurrency)
        {
            Debug.Log("DevToDevSDK.InGamePurchase " + purchaseId + " " + purchaseType + " x" + purchaseAmount + " for " + purchasePrice + " " + purchaseCurrency);
        }

        public static void Level(int level, Dictionary<string, int> resources)
        {
            Debug.Log("DevToDevSDK.Level " + level + " " + Describe(resources));
        }

        public static void Tutorial(int step)
        {
            Debug.Log("DevToDevSDK.Tutorial " + step);
        }

        public static void SocialNetworkConnect(DevToDevSocialNetwork network)
        {
            Debug.Log("DevToDevSDK.SocialNetworkConnect " + network);
        }

        static string Describe(Dictionary<string, int> values)
        {
            if (values == null) return "{}";
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, int> kv in values) parts.Add(kv.Key + "=" + kv.Value);
            return "{" + string.Join(", ", parts.ToArray()) + "}";
        }
    }

    public enum DevToDevSocialNetwork { Facebook }

    // Tutorial steps with a meaning of their own; other steps are the game's numbers.
    public static class DevToDevTutorialState
    {
        public const int Start = -1;
        public const int Finish = -2;
    }
}

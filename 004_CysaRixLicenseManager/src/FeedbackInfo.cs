/*
 * Hashtable that round-trips through a flat "key:value;key:value" string, which LicenseManagerPage
 * stores in a farm property to keep per-product feedback counts.
 */
using System;
using System.Collections;

namespace CysaRix.LicenseManager
{
    public class FeedbackInfo : Hashtable
    {
        public override string ToString()
        {
            string result = string.Empty;
            foreach (var item in this.Keys)
            {
                if (result != string.Empty) result += ";";
                result += item.ToString() + ":" + this[item].ToString();
            }
            return result;
        }
        public static FeedbackInfo Parse(string value)
        {
            string[] items = value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (items != null)
            {
                FeedbackInfo result = new FeedbackInfo();
                for (int i = 0; i < items.Length; i++)
                {
                    // Each item is split at ':' and its first two parts are kept, so "a:1;b:2"
                    // gives a→"1" and b→"2" as strings; an item without ':' throws, and a repeated
                    // key makes Add throw.
                    result.Add(items[i].Split(':')[0], items[i].Split(':')[1]);
                }
                return result;
            }
            else
            {
                return null;
            }
        }
    }
}

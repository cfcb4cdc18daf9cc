using System;
using System.Collections;
using MelsaVex.Helper.DataObject;

namespace ISBNetworkHealthUtility.Compliance
{
    /// <summary>
    /// Matches the name of a monitored security application against the products Security Center
    /// reports.
    /// </summary>
    public static class SecurityCenterComplianceRule
    {
        /// <summary>
        /// The index in the list (ThirdPartyFirewallInfo, AntiVirusInfo or AntiSpywareInfo items,
        /// by type) of the product whose display name shares the most words with the name; -1 when
        /// none shares a word.
        /// </summary>
        public static int GetMostMatchedApplicationName(string name, ArrayList list, ApplicationType type)
        {
            int nBest = -1;
            int nBestScore = 0;
            if (string.IsNullOrEmpty(name) || list == null)
            {
                return nBest;
            }
            string[] words = name.ToLowerInvariant().Split(new char[] { ' ', '-', '_', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < list.Count; i++)
            {
                string displayName = GetDisplayName(list[i], type);
                if (string.IsNullOrEmpty(displayName))
                {
                    continue;
                }
                displayName = displayName.ToLowerInvariant();
                int nScore = displayName == name.ToLowerInvariant() ? int.MaxValue : 0;
                foreach (string word in words)
                {
                    if (nScore != int.MaxValue && displayName.Contains(word))
                    {
                        nScore++;
                    }
                }
                if (nScore > nBestScore)
                {
                    nBest = i;
                    nBestScore = nScore;
                }
            }
            return nBest;
        }

        private static string GetDisplayName(object item, ApplicationType type)
        {
            switch (type)
            {
                case ApplicationType.Firewall:
                    return item is ThirdPartyFirewallInfo ? ((ThirdPartyFirewallInfo)item).displayName : null;
                case ApplicationType.AntiVirus:
                    return item is AntiVirusInfo ? ((AntiVirusInfo)item).displayName : null;
                case ApplicationType.AntiSpyware:
                    return item is AntiSpywareInfo ? ((AntiSpywareInfo)item).displayName : null;
                default:
                    return null;
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    /// <summary>The coin-pack bundles of one cohort.</summary>
    [Serializable]
    public class IAPBundleCohortDataPair
    {
        public string cohort;
        public List<IAPBundleData> iapbundles = new List<IAPBundleData>();
    }
}

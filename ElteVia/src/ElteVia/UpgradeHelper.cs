/*
 * Turns TalmedorGenerator's integer answers about allowed features and input limits into bools,
 * treating any nonzero value as true.
 */
using VeltaDex;

namespace ElteVia
{
    class UpgradeHelper
    {
        public static bool AllowMagicSpot(TalmedorGenerator spTalmedor)
        {
            bool bResult = false;
            if (spTalmedor.AllowMagicSpot() != 0)
            {
                bResult = true;
            }
            return bResult;
        }

        public static bool AllowBurnToDvd(TalmedorGenerator spTalmedor)
        {
            bool bResult = false;
            if (spTalmedor.AllowBurnToDvd() != 0)
            {
                bResult = true;
            }
            return bResult;
        }

        public static bool TestInputLimit(TalmedorGenerator spTalmedor, int iPhotos, int iVideos, int iMusic)
        {
            bool bResult = false;
            int iDurationLimit = 0;
            // The result depends only on the duration limit written to the out value; a zero limit
            // gives false.
            spTalmedor.TestInputLimit(out iDurationLimit, iPhotos, iVideos, iMusic);
            if (iDurationLimit != 0)
            {
                bResult = true;
            }
            return bResult;
        }


    }
}

/*
 * Checks conversion in both directions between a composed name with the fullwidth tilde and its
 * decomposed form with the wave dash.
 */
using System.Text;
using ElriBex.Common.Encode;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class UTFConvertUtilTests
    {
        [Fact]
        public void DecomposedJapaneseNameBecomesComposedAndBack()
        {
            // Decomposed (NFD) form: voiced kana decomposed, WAVE DASH as the tilde.
            string composed = "データ～バックアップ ガイド.txt";
            string mac = "データ〜バックアップ ガイド.txt".Normalize(NormalizationForm.FormD);
            // The lengths differ because each voiced kana becomes two characters when decomposed.
            Assert.NotEqual(composed.Length, mac.Length);

            Assert.Equal(composed, UTFConvertUtil.ConvertMacToWin(mac));
            Assert.Equal(mac, UTFConvertUtil.ConvertWinToMac(composed));
        }
    }
}

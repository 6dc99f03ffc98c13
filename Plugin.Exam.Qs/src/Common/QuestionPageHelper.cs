/*
 * Maps an average score on a 0–100 scale to a star-rating image in quarter-star steps.
 * GetStarByScore scales the score to 0–5 stars, snaps the fractional part to a quarter by reading
 * digits from a two-decimal string, then picks the matching bitmap resource and converts it to a
 * WPF image source.
 */
using System.Globalization;
using ST.Common.ToolsHelper;
using ST.Common;
using Plugin.Exam.Qs.Properties;

namespace Plugin.Exam.Qs.Common
{
    public class QuestionPageHelper
    {
      public static System.Windows.Media.ImageSource GetStarByScore(double avgScore)
        {
             // Scales the score to stars, e.g. 73 gives 3.65.
             double stars=5*(avgScore/100);
            // The fixed two-decimal text lets the whole part and hundredths be read by position;
            // it also rounds, e.g. 3.654 becomes "3.65". The layout holds only while stars stay
            // below 10, so the whole part is one digit.
            string starsText=stars.ToString("0.00");
            int wholeStars=int.Parse(starsText.Substring(0,1));
            // Starting at index 2 skips the decimal separator whatever character the current
            // culture uses.
            int hundredths=int.Parse(starsText.Substring(2,2));
            // A zero rating skips snapping and falls through to case 0.
            if (stars>0)
            {
            // Any nonzero fraction snaps up to a quarter band: .01–.30 to .25, .31–.60 to .50,
            // .61–.99 to .75, so 3.65 becomes 3.75. A zero fraction stays whole.
            if(hundredths>0&&hundredths<=30)
            {
                hundredths=25;
            }
            else if(hundredths>30&&hundredths<=60)
            {
                hundredths=50;
            }
            else if(hundredths>60&&hundredths<=99)
            {
                hundredths=75;
            }
            else if (hundredths > 99)
            {
                if (wholeStars < 5) { wholeStars++; }
                hundredths = 0;
	        }
            // Joining gives text such as "3.25", "3.5", "3.75" or "3.0". The invariant culture
            // reads the dot as the decimal point. Quarters are exact in binary, so the value times
            // 100 is an exact integer.
            stars = float.Parse(string.Format("{0}.{1}",wholeStars,hundredths), CultureInfo.InvariantCulture);
            }

            // The case key is stars in hundredths, e.g. 3.75 gives 375.
            switch ((int)(stars * 100))
            {
                case 0:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_0_0);
                case 25:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_0_1);
                case 50:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_0_2);
                case 75:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_0_3);
                case 100:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_1);
                case 125:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_1_1);
                case 150:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_1_2);
                case 175:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_1_3);
                case 200:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_2);
                case 225:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_2_1);
                case 250:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_2_2);
                case 275:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_2_3);
                case 300:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_3);
                case 325:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_3_1);
                case 350:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_3_2);
                case 375:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_3_3);
                case 400:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_4);
                case 425:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_4_1);
                case 450:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_4_2);
                case 475:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_4_3);
                case 500:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_5);
                // Unmatched keys show the empty rating. For example, a score of 105 gives 5.25, so
                // key 525.
                default:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_0_0);
            }
        }
    }
}

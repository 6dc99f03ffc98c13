using System.Globalization;
using ST.Common.ToolsHelper;
using ST.Common;
using Plugin.Exam.Qs.Properties;

namespace Plugin.Exam.Qs.Common
{
    public class QuestionPageHelper
    {
      /// <summary>
      /// Maps a 0–100 score to one of 21 star pictures in quarter-star steps, from zero up to five
      /// stars.
      /// </summary>
      public static System.Windows.Media.ImageSource GetStartByScore(double avgScore)
        {
             // Scales the score to a 0–5 star value, so a score of 73 gives 3.65.
             double css=5*(avgScore/100);
            string css1=css.ToString("0.00");
            // Reads the text form as one whole-star digit followed by two hundredths digits, so
            // "3.65" gives 3 and 65.
            int pos1=int.Parse(css1.Substring(0,1));
            int pos2=int.Parse(css1.Substring(2,2));
            // A zero value skips the snapping and goes straight to the empty picture.
            if (css>0)
            {
            // Snaps hundredths in bands: 1–30 become 25, 31–60 become 50, and 61–99 become 75. A
            // value of 0 stays, which keeps whole stars whole, and 65 becomes 75.
            if(pos2>0&&pos2<=30)
            {
                pos2=25;
            }
            else if(pos2>30&&pos2<=60)
            {
                pos2=50;
            }
            else if(pos2>60&&pos2<=99)
            {
                pos2=75;
            }
            else if (pos2 > 99)
            {
                if (pos1 < 5) { pos1++; }
                pos2 = 0;
	        }
            // Rebuilds the value with invariant culture so "." always parses as the decimal point;
            // 3 and 75 give 3.75.
            css = float.Parse(string.Format("{0}.{1}",pos1,pos2), CultureInfo.InvariantCulture);
            }

            // Scaling by 100 makes case keys in steps of 25, so 3.75 becomes 375 and selects
            // star_3_3.
            switch ((int)(css * 100))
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
                // Any value with no matching step shows zero stars.
                default:
                    return ConvertHelper.ChangeBitmapToImageSource(Resources.star_0_0);
            }
        }
    }
}

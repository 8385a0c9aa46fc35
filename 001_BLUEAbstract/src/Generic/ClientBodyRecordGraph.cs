/*
 * Draws a small line chart of client measurement values, in list order, onto a white bitmap and
 * returns it, or returns null for an empty list.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace BLUE.Abstract.Generic
{
    public static class ClientBodyRecordGraph
    {
        #region Create Graph

        public static Bitmap CreateGraph(List<ClientBodyRecord> iRecords)
        {
            if (iRecords.Count > 0)
            {
                float minVal = 0F;
                float maxVal = 0F;
                foreach (ClientBodyRecord rec in iRecords)
                {
                    if (rec.Value > maxVal) maxVal = (float)rec.Value;
                    if (rec.Value < minVal) minVal = (float)rec.Value;
                }
                // Half the maximum is added as headroom. For example, a maximum of 80 becomes 120,
                // so scaleY is 50 / 120 ≈ 0.417 and a value of 80 is plotted at y = 50 − 33.3 =
                // 16.7.
                maxVal = maxVal + (maxVal / 2);

                float height = 50;
                float width = 50;

                Bitmap pic = new Bitmap((Int32)width + 10, (Int32)height);
                Graphics g = Graphics.FromImage(pic);
                g.FillRectangle(Brushes.White, 0, 0, width + 10, height);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // If every value is 0 or less, maxVal stays 0 and the scale is 0, so points lie flat on the base.
                float scaleY = maxVal > 0F ? height / maxVal : 0F;
                // Points are spread evenly over 50 pixels starting at x = 5. With one record the
                // loop never runs and a blank white image is returned.
                float scaleX = width / (iRecords.Count - 1);
                float posX=5;

                // Each step draws the current and the next point and joins them, so inner points
                // are drawn twice.
                for(int i=0; i < iRecords.Count -1; i++)
                {
                    float posY = height - ((float)iRecords[i].Value * scaleY);
                    float posY2 = height - ((float)iRecords[i + 1].Value * scaleY);
                    float posX2 = posX + scaleX;
                    g.FillEllipse(Brushes.Blue, posX - 2, posY - 2, 4, 4);
                    g.FillEllipse(Brushes.Blue, posX2 - 2, posY2 - 2, 4, 4);
                    g.DrawLine(Pens.Blue, posX, posY, posX2, posY2);
                    posX = posX + scaleX;
                }

                return pic;
            }

            return null;
        }

        #endregion
    }
}

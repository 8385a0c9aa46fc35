/*
 * One media element placed on a presentation scene: its kind, value, position, size, font and
 * alignment. Most members are plain properties; only ForeColor checks its input.
 */
using System;
using BLUE.Abstract;
using System.Drawing;
using System.ComponentModel.DataAnnotations;

namespace BLUE.Web.Abstract.CPWebModels
{
    public class Media
    {
        public int ID { get; set; }
        public int PresentationID { get; set; }
        public MediaItemType Type { get; set; }
        public string Value { get; set; }
        public int XPos { get; set; }
        public int YPos { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string AspectRatio { get; set; }
        public float FontSize { get; set; }
        public HorizontalAlignment TextAlign { get; set; }

        private string strForeColor;
        private bool blnIsBold;
        private bool blnIsItalic;
        
        public bool IsBold
        {
            get { return this.blnIsBold; }
            set { this.blnIsBold = value; }
        }

        public bool IsItalic
        {
            get { return this.blnIsItalic; }
            set { this.blnIsItalic = value; }
        }
        
        public string ForeColor
        {
            get
            {
                return this.strForeColor;
            }
            // The value is parsed as an HTML color only to test it, and the result is dropped. Any
            // failure, a null value included, becomes a ValidationException and keeps the old
            // color. A valid value is stored lowercased, so "#FF0000" is kept as "#ff0000" and a
            // name such as "Red" as "red".
            set
            {
                try
                {
                    Color _Color = System.Drawing.ColorTranslator.FromHtml(value.ToLower());
                }
                catch (Exception)
                {
                    throw new ValidationException("Invalid hexadecimal color number.");
                }

                this.strForeColor = value.ToLower();
            }
        }

        /// <summary>
        /// The enum is nested, so outside code names it Media.HorizontalAlignment.
        /// </summary>
        public enum HorizontalAlignment
        {
            Left,
            Center,
            Right
        }
    }
}

/*
 * Holds a category id with a title, a screen rectangle, or both, and answers whether a point falls
 * on that rectangle. The short JSON keys are what serialized data depends on.
 */
using System.Drawing;
using Newtonsoft.Json;

namespace BLUE.Abstract.ChairSide
{
	public class PCategoryIcon
	{
		[JsonProperty("_pci1")]
		public int Id;
		[JsonProperty("_pci2")]
		public string Title;
		[JsonProperty("_pci3")]
		public Rectangle Rect;
		public PCategoryIcon(int iCatId, string iTitle)
		{
			this.Id = iCatId;
			this.Title = iTitle;
		}

		public PCategoryIcon(int iCatId, int iX, int iY , int iW , int iH)
		{			
			this.Id = iCatId;
			this.Rect.X = iX;
			this.Rect.Y = iY;
			this.Rect.Width = iW;
			this.Rect.Height = iH;		
		}
		public PCategoryIcon(int iCatid, Rectangle iRectangle, string iTitle):
			this(iCatid,iTitle)
		{
			this.Rect	= iRectangle;			
		}
		public bool IntersectsPoint(Point iPoint)
		{
			// Edges count as inside. With Rect (10,10,20,20), points at X 10 and X 30 both hit.
			if(iPoint.X >= this.Rect.X && iPoint.X <= this.Rect.X + this.Rect.Width &&
				iPoint.Y >= this.Rect.Y && iPoint.Y <= this.Rect.Y + this.Rect.Height)
				return true;
			return false;

		}
	}
}

/*
 * Wraps a ListBase as a display item, taking its Name and Id as the title and list id. Its
 * pipe-separated Value is unpacked into a color and two integer settings. Parts missing from Value
 * leave their defaults, SkyBlue and -1.
 */
#region using
using System;
using System.Drawing;
using BLUE.Global.Abstract;
using BLUE.Abstract.Generic;
#endregion
namespace BLUE.Abstract.Schedule
{
	#region using
	#endregion
	public class TreatmentItem
	{
		#region privates
		Color _color = Color.SkyBlue;
		string _title = "";
		int _listId=-1;
		ListBase _listBase = new ListBase();
		int _beforeSendMsg = -1;
		int _afterSendMsg = -1;
		#endregion
		#region getter setter
		public Color Color
		{
			get { return _color; }
			set { _color = value; }
		}
		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}
		public int ListId
		{
			get { return _listId ; }
			set { _listId  = value; }
		}
		public ListBase ListBase
		{
			get { return _listBase; }
			set { _listBase = value; }
		}
		public int BeforeSendMsg
		{
			get { return _beforeSendMsg; }
			set { _beforeSendMsg = value; }
		}
		public int AfterSendMsg
		{
			get { return _afterSendMsg; }
			set { _afterSendMsg = value; }
		}
		#endregion
		#region constructor
		public TreatmentItem(ListBase iListBase)
		{
			setValue(iListBase);
			this._title = iListBase.Name;
			this._listId = iListBase.Id;
			this._listBase = iListBase;
		}
		private void setValue(ListBase iListBase)
		{
			if(String.IsNullOrEmpty(iListBase.Value))
			{
				return;
			}
			// Value holds an ARGB integer, then BeforeSendMsg, then AfterSendMsg. For example,
			// "255|3" sets the color from 255, sets BeforeSendMsg to 3 and leaves AfterSendMsg at
			// -1. A non-numeric part throws FormatException out of the constructor.
			string[] subValues = iListBase.Value.Split('|');
			if (subValues.Length != 0)
			{
				_color = subValues.Length != 0 ?Color.FromArgb(Convert.ToInt32(subValues[0])) : Color.SkyBlue;
				_beforeSendMsg = subValues.Length > 1 ? Convert.ToInt32(subValues[1]) : -1;
				_afterSendMsg = subValues.Length > 2 ? Convert.ToInt32(subValues[2]) : -1;
			}
		}
		#endregion
		
		#region method

		#endregion
	}
	
}

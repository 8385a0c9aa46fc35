namespace BLUE.Global.Abstract
{
	/// <summary>
	/// represents a class that contains common objects for flash client
	/// </summary>
	public class FlashClassBase : ClassBase
	{
		/// <summary>
		/// generates a flash client xml string
		/// </summary>
		/// <returns>xml string</returns>
		public virtual string ToFlashObject()
		{
			// Only Id is written; subclasses override this to add their own fields.
			return "<object><p id='id'>" + Id.ToString() + "</p></object>";
		}
	}
}

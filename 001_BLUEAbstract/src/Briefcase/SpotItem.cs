/*
 * Declares SpotItem, a FlashClassBase subclass with only an empty constructor.
 */
using System.Data.SqlClient;
namespace BLUE.Abstract.Briefcase {
	public class SpotItem : BLUE.Global.Abstract.FlashClassBase {
		public SpotItem() {
			
		}
	}
}

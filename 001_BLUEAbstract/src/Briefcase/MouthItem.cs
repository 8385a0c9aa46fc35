/*
 * Declares MouthItem, a FlashClassBase subclass with only an empty constructor.
 */
namespace BLUE.Abstract.Briefcase {
	public class MouthItem : BLUE.Global.Abstract.FlashClassBase {
		public MouthItem() {
			
		}
	}
}

/*
 * One presentation with its ids, texts, catalog fields and an ordered list of scenes. SceneItems
 * stays null until it is assigned.
 */
using System.Collections.Generic;

namespace BLUE.Web.Abstract.CPWebModels
{
	public class Presentation
	{               
		public int ID { get; set; }        
		public int OfficeID { get; set; }        
		public int OrgID { get; set; }        
		public int SeriesID { get; set; }        
		public string Index { get; set; }        
		public string Title { get; set; }
		/// <summary>
		/// DocType is a public field, not a property, so code that reads only properties by
		/// reflection will not see it.
		/// </summary>
		public int DocType;
        public string Header { get; set; }        
		public string Link { get; set; }        
		public string CatNum { get; set; }
        public string CatSearch { get; set; }        
		public int rt { get; set; }
		public string Description { get; set; }				
		public string ImageFilename { get; set; }

        public List<Scene> SceneItems { get; set; }

        public BLUE.Abstract.PresentationType Type { get; set; }

        public bool IsCustom { get; set; }
	}
}

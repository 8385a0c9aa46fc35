/*
 * One scene: an id and the media items placed on it.
 */
using System.Collections.Generic;

namespace BLUE.Web.Abstract.CPWebModels
{
    public class Scene
    {
        public int ID { get; set; }

        public List<Media> MediaItems { get; set; }
    }
}

/*
 * Declares, as plain public fields, where a canvas item sits, how it shows and how it may be
 * handled, for its subclasses to inherit. Newtonsoft.Json writes these fields under the short keys
 * _cib1 to _cib20, so those keys must stay fixed for stored JSON to read back.
 */
using System.Collections.Generic;
using BLUE.Global.Abstract;
using Newtonsoft.Json;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// An item placed on a layout canvas: its position and size, its titles, the images it shows
    /// and what the user may do with it.
    /// </summary>
    public abstract class CanvasItemBase : ClassBase
    {
        /// <summary>
        /// Starts at -1, while the other numbers start at 0.
        /// </summary>
        [JsonProperty("_cib1")] public int LayoutId = -1;
        [JsonProperty("_cib2")] public int X;
        [JsonProperty("_cib3")] public int Y;
        [JsonProperty("_cib4")] public int W;
        [JsonProperty("_cib5")] public int H;
        [JsonProperty("_cib6")] public string Title = string.Empty;
        [JsonProperty("_cib7")] public string SubTitle = string.Empty;
        [JsonProperty("_cib8")] public string VisualData = string.Empty;
        [JsonProperty("_cib9")] public short Border;
        [JsonProperty("_cib10")] public short ImageNumber;
        [JsonProperty("_cib11")] public bool ShowTitle;
        [JsonProperty("_cib12")] public bool ShowDetails;
        /// <summary>
        /// IsEnabled starts true; every other flag starts false.
        /// </summary>
        [JsonProperty("_cib13")] public bool IsEnabled = true;
        [JsonProperty("_cib14")] public bool IsLinkable;
        [JsonProperty("_cib15")] public bool IsEditable;
        [JsonProperty("_cib16")] public bool IsMovable;
        [JsonProperty("_cib17")] public bool IsResizable;
        [JsonProperty("_cib18")] public bool IsSelected;
        [JsonProperty("_cib19")] public bool IsDeletable;
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        [JsonProperty("_cib20")] public List<ClientImage> Images = new List<ClientImage>();
    }
}

/*
 * Bundles up to one int, four floats and three objects into a single untyped carrier. The
 * constructors chain, so each larger overload sets its extra members on top of a smaller one, and
 * anything not set stays at 0 or null. No constructor sets Int1.
 */
using Newtonsoft.Json;

namespace BLUE.Global.Abstract {

    /// <summary>
    /// Tool class for passing the items between the FlexScheduler façade and the underlying engine
    /// </summary>
    public class ObjObj {
        [JsonProperty("_oo1")]
        public int Int1;
        [JsonProperty("_oo2")]
        public float Float1;
        [JsonProperty("_oo3")]
        public float Float2;
        [JsonProperty("_oo4")]
        public float Float3;
        [JsonProperty("_oo5")]
        public float Float4;
        [JsonProperty("_oo6")]
        public object Obj1;
        [JsonProperty("_oo7")]
        public object Obj2;
        [JsonProperty("_oo8")]
        public object Obj3;

        public ObjObj(object iObj1) {
            Obj1 = iObj1;
        }

        public ObjObj(object iObj1, object iObj2) : this(iObj1) {
            Obj2 = iObj2;
        }

        public ObjObj(float iFloat1, float iFloat2, object iObj1) {
            Float1 = iFloat1;
            Float2 = iFloat2;
            Obj1 = iObj1;
        }

        public ObjObj(float iFloat1, float iFloat2, object iObj1, object iObj2) : this(iFloat1, iFloat2, iObj1)  {
           Obj2 = iObj2;
        }

        public ObjObj(float iFloat1, float iFloat2, float iFloat3, float iFloat4, object iObj1) : this(iFloat1, iFloat2, iObj1) {
            Float3 = iFloat3;
            Float4 = iFloat4;
        }
        
        /// <summary>
        /// The second object argument goes into Obj3, not Obj2, so Obj2 stays null with this
        /// overload.
        /// </summary>
        public ObjObj(float iFloat1, float iFloat2, float iFloat3, float iFloat4, object iObj1, object iObj3)
            : this(iFloat1, iFloat2, iFloat3, iFloat4, iObj1) {
            Obj3 = iObj3;
        }
    }
}

using Newtonsoft.Json;

namespace BLUE.Global.Abstract {

    /// <summary>
    /// Support class for progress tracking
    /// </summary>
    public class ProgressBase {
        /// <summary>
        /// Completed portion of the progress
        /// </summary>
        [JsonProperty("_pb1")]
        public int Completed;
        /// <summary>
        /// Remaining portion of the progress
        /// </summary>
        [JsonProperty("_pb2")]
        public int Remaining;
        /// <summary>
        /// Integral percentile for complete portion
        /// </summary>
        [JsonProperty("_pb4")]
        public int Percentage {
            get {
                float perc = PercentFloat;
                if (perc > 0)
                    return (int)(perc*100.0f);
                return 0;
            }
        }
        /// <summary>
        /// Portion of the complete progress represented by the float number
        /// </summary>
        [JsonProperty("_pb3")]
        public float PercentFloat {
            get {
                if (Total > 0)
                    return ((float)Completed/(float)Total);
                return 0.0f;
            }
        }
        [JsonProperty("_pb5")]
        public int Total {
            get {
                return Completed + Remaining;
            }
        }

        /// <summary>
        /// Test if both Completed and Remaining parts of the progress are negative. Negative for the case when progress is not calculated.
        /// </summary>
        [JsonProperty("_pb6")]
        public bool IsAllNegative {
            get {return (Completed==-1)&&(Remaining==-1);}
        }

        /// <summary>
        /// Basic parameterless constructor.
        /// </summary>
        public ProgressBase() {}
    }
}

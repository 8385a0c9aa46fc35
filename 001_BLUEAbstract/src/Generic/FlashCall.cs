/*
 * Holds a function name and its XML argument nodes for one call.
 */
using System.Xml;

namespace BLUE.Abstract.Generic {
  public class FlashCall {
    public string     functionName;
    public XmlNodeList arguments;

    public FlashCall() {
    }
  }
}

/*
 * Declares an attribute with no data or behaviour, usable only as a marker.
 */
namespace Raltero.Utils {
  public class PreserveAttribute : System.Attribute {
    public PreserveAttribute() {
    }
  }
}

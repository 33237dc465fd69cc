// Stands in for the ALittle utility library: its shared wait instructions.
using UnityEngine;

namespace ALittle
{
    public static class Util
    {
        public static readonly WaitForSeconds SEC_POINT_FIVE = new WaitForSeconds(0.5f);
    }
}

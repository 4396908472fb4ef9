/*
 * Holds a date as day, month and year, three packed 32-bit integers.
 */
using System.Runtime.InteropServices;

namespace TORRADOR.Readers
{
  // Structures
  [StructLayoutAttribute( LayoutKind.Sequential, Pack = 1 )]
  public struct Date
  {
    public System.Int32 Day;
    public System.Int32 Month;
    public System.Int32 Year;
  }
}

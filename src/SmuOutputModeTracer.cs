/*
 * Defines two output modes, V and I, fixed at values 0 and 1.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
  public enum SmuOutputModeTracer
  {
    V = 0,
    I = 1,
  }
}

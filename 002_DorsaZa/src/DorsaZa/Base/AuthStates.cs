/*
 * Three lowercase state values, numbered 0 to 2 in declared order.
 */
namespace WelraTix.DorsaZa.Base
{
    public enum AuthStates
    {
        pending,
        fullfilled,
        denied
    }
}

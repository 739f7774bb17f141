/*
 * Four lowercase kinds; AddRecoverEmail passes session to SuccessPage.
 */
namespace WelraTix.DorsaZa.Base
{
    public enum AuthTypes
    {
        login,
        twoFactor,
        authorization,
        session
    }
}

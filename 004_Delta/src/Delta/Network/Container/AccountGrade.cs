/*
 * Account grades with gapped numeric values, from None at 0 up to Master at 99999.
 */
namespace Delta.Network.Container
{
    public enum AccountGrade
    {
        None = 0,
        General = 1,
        PrecedeUser = 5,
        Exhibitor = 10,
        Developer = 20,
        Staff = 30,
        Owner = 9999,
        Master = 99999,
    }
}

/*
 * Period choices stored as ints 0 to 2, so the zero default is LIMITED.
 */
namespace Delta.Ui.GameMenu
{
    enum Period : int
    {
        LIMITED = 0,
        ONLYPERIOD = 1,
        ALL = 2,
    }
}

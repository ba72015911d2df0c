/*
 * Supplier lookup window listing sir_cd codes with sir_nm names.
 */
namespace torrelio
{
    public class BASV8030 : BaseSearchForm
    {
        public BASV8030()
        {
            buildLookup("仕入先検索", "sir_cd", "sir_nm");
        }
    }
}

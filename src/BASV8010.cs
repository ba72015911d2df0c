/*
 * Item lookup window listing hin_cd codes with hin_nm names.
 */
namespace torrelio
{
    public class BASV8010 : BaseSearchForm
    {
        public BASV8010()
        {
            buildLookup("品目検索", "hin_cd", "hin_nm");
        }
    }
}

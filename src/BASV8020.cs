/*
 * Customer lookup window listing tok_cd codes with tok_nm names.
 */
namespace torrelio
{
    public class BASV8020 : BaseSearchForm
    {
        public BASV8020()
        {
            buildLookup("得意先検索", "tok_cd", "tok_nm");
        }
    }
}

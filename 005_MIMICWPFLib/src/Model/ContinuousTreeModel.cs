/*
 * A fixed category node named ".Continuous" with an empty description. Its setters ignore their
 * values and its BuildChildren adds nothing.
 */
namespace MIMICWPFLib.Model
{
    using MIMICShared.Model;
    using MIMICShared.Services;
    using MIMICWPFLib.Properties;

    public class ContinuousTreeModel : CategoryTreeModel
    {
        static readonly string NAME = ".Continuous";
        public override string Name
        {
            get
            {
                return NAME;
            }
            set
            {
            }
        }

        public override string Desc
        {
            get
            {
                return string.Empty;
            }

            set
            {
                ;
            }
        }
        public override void BuildChildren(IRelInfoService relInfoService)
        {

        }
        public ContinuousTreeModel() : base() { }

    }
}

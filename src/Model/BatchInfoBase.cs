/*
 * Groups items of one type into new, modified and deleted arrays for a single batch.
 */
namespace WSReport.Web.Model
{
    public abstract class BatchInfoBase<TItem> where TItem : class
    {
        public TItem[] NewItems { get; set; }

        public TItem[] ModItems { get; set; }

        public TItem[] DelItems { get; set; }
    }
}

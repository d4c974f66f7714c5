namespace WSReport.Web.Model
{
    /// <summary>
    /// Batch edit payload for WellInfo rows.
    /// </summary>
    public class WellInfoBatch : BatchInfoBase<WellInfo>
    {
    }
}

namespace Gartetix.GartetixX.Data
{
  /// <summary>
  /// Name is the Outlook or Exchange property, Match the record's field ("" when not mapped).
  /// ReadOnly items are read but never written back.
  /// </summary>
  public class MappingsetItem
  {
    public string Name { get; set; } = "";
    public string Match { get; set; } = "";
    public bool ReadOnly { get; set; }
  }
}

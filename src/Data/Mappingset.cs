/*
 * Mapping items, keyed case-sensitively by name, one item per name.
 */
using System;
using System.Collections.Generic;

namespace Gartetix.GartetixX.Data
{
  public class Mappingset
  {
    public Dictionary<String, MappingsetItem> Items { get; } = new Dictionary<String, MappingsetItem>();
  }
}

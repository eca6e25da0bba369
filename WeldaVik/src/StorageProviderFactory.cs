/*
 * Returns an XmlLoader when erp.connection is "dms" in any case, otherwise a KeyedVariableMapper.
 */
using System;

using MelnoTec.Common;

sealed class StorageProviderFactory
{
  public static IGroupResolver Create(IConfig cfg)
  {
    if (cfg.GetStringSetting("erp.connection")?.ToLower() == "dms")
    {
      return new XmlLoader(cfg);
    }
    else
    {
      return new KeyedVariableMapper();
    }
  }
}

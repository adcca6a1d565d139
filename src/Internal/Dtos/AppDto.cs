/*
 * Captures the app's bundle identifier and version from Unity's Application when created, using
 * "unknown" if the version is null.
 */
using System;
using UnityEngine;
using JetBrains.Annotations;

namespace Calrora.Internal.Dtos
{
  [Serializable]
  [UsedImplicitly]
  public class AppDto
  {
      public string package_name;
      public string version;
                                    
      public AppDto()
      {
          version = Application.version ?? "unknown";
          package_name = Application.identifier;
      }
      
  }
}

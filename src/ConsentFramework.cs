/*
 * Deprecated enum of consent-framework choices. The type and every member carry an Obsolete
 * attribute, and each member has an InspectorName for Unity's Inspector.
 */
using System;
using UnityEngine;

namespace Calrora
{
    /// <summary>
    /// Obsolete is used without its error flag, so any use only warns and still compiles.
    /// </summary>
    [Serializable]
    [Obsolete("ConsentFramework has been deprecated and will be removed in a future release.")]
    public enum ConsentFramework
    {
        [InspectorName("IAB TCF v1.1")]
        [Obsolete("ConsentFramework has been deprecated and will be removed in a future release.")]
        IabConsentFramework11,
        [InspectorName("IAB TCF v2.0")]
        [Obsolete("ConsentFramework has been deprecated and will be removed in a future release.")]
        IabConsentFramework20,
        [InspectorName("Read From PlayerPrefs")]
        [Obsolete("ConsentFramework has been deprecated and will be removed in a future release.")]
        ReadFromPlayerPrefs
    }
}

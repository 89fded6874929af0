/*
 * Serializable, non-generic ObjectRef subclass whose target type is fixed to
 * SOLVEDEXLocalizerConfig.
 */
using UnityEngine;
using DLC;

[System.Serializable]
public class SOLVEDEXLocalizerConfigRef : ObjectRef<SOLVEDEXLocalizerConfig> {
}

/*
 * Empty serializable abstract class; it declares no members.
 */
using UnityEngine;

[System.Serializable]
public abstract class PSData
{

}

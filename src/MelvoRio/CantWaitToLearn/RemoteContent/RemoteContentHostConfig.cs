/*
 * Holds two serialized names, an assets manifest file and an unarchived directory, as an
 * editor-creatable asset, and exposes each through a read-only property.
 */
using SRF;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.RemoteContent
{
    [CreateAssetMenu(fileName = "RemoteContentSettings", menuName = "CWTL/" + "Remote Content Host Settings")]
    public class RemoteContentHostConfig : ScriptableObject
    {
        [SerializeField] protected string assetsManifest = "assets.v1.json";
        [SerializeField] protected string unarchivedDirectory = "unarchived.v3";
        
        public string AssetsManifest => assetsManifest;
        public string UnarchivedDirectory => unarchivedDirectory;
    }
}

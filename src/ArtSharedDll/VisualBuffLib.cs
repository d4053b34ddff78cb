/*
 * Unity asset that stores a list of visual buff definitions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ArtSharedDll
{
    public class VisualBuffLib : ScriptableObject {
        public List<VisualBuffInfo> buffLib;
    }
}

/*
 * Drives one avatar appearance in a scene: it registers itself as the shared effect resource
 * manager in Awake, deserializes and initialises the appearance in Start, and advances it every
 * frame. Effects load from Resources under an Fx/ prefix, reclaimed instances are destroyed, and
 * preloading and clearing do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonoUpdater : MonoBehaviour, ArtSharedDll.EffectResourceManagerBase
{
	public ArtSharedDll.AvatarAppearance mTargetApp;
	public ArtSharedDll.AvatarAppearanceData mTargetAppData;
	
	private void Awake()
	{
		ArtSharedDll.ResourceManagerHolder.Instance = this;
	}

	private void Start()
	{
		mTargetAppData.Deserialize();
		mTargetApp.Init(mTargetAppData, false, null);
	}

	public void Update()
	{
		mTargetApp.UpdateAvatar(Time.deltaTime, true);
	}

    public GameObject GetEffectInstance(string path)
    {
        return Instantiate(UnityEngine.Resources.Load("Fx/" + path)) as GameObject;
    }

    public Object GetResource(string path)
    {
        return UnityEngine.Resources.Load(path);
    }

    public void ReclaimEffectInstance(string path, GameObject eff)
    {
        UnityEngine.Object.Destroy(eff);
    }

    public void PreloadEffects(HashSet<string> resources)
    {
    }

    public void ClearAllEffectInstance()
    {
    }
}

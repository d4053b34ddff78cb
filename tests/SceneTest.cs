using System;
using System.IO;
using ArtSharedDll;
using UnityEngine;
using Xunit;

// the stand-in and the project keep static state: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty scene; StartPreview builds the preview scene as the example does and runs its
// first frame, in which the MonoUpdater registers as the resource manager and initialises the avatar.
public abstract class SceneTest
{
    protected Camera mCamera;

    /// <summary>
    /// xUnit makes a new instance for each test, so this reset runs before every test.
    /// </summary>
    protected SceneTest()
    {
        EngineHost.ResetScene();
        // Cleared so that the first frame of StartPreview shows the MonoUpdater registering.
        ResourceManagerHolder.Instance = null;
        AvatarCtrlEffectController.ControllerDic.Clear();
    }

    protected AvatarAppearance StartPreview(AvatarAppearanceData data = null)
    {
        mCamera = PreviewScene.CreateMainCamera();
        AvatarAppearance avatar = PreviewScene.CreateAvatar("Hero", new GameObject("Stage").transform);
        PreviewScene.CreateUpdater(avatar, data ?? PreviewScene.CreateAvatarData());
        // A zero-length frame runs the first Update without moving any clip or timer.
        EngineHost.RunFrame(0f);
        return avatar;
    }

    // another avatar on the hero's stage at x, built and initialised as the preview does the hero, its data's ID its name
    protected static AvatarAppearance AddAvatar(AvatarAppearance hero, string name, float x, MagicWeaponAnimData mw = null)
    {
        AvatarAppearance a = PreviewScene.CreateAvatar(name, hero.transform.parent);
        a.transform.localPosition = new Vector3(x, 0f, 0f);
        AvatarAppearanceData data = PreviewScene.CreateAvatarData();
        data.ID = name;
        data.mwAnimData = mw;
        data.Deserialize();
        a.Init(data, false, null);
        return a;
    }

    // what the code logs through Debug while act runs
    protected static string CaptureLog(Action act)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            act();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}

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

    protected SceneTest()
    {
        EngineHost.ResetScene();
        ResourceManagerHolder.Instance = null;
        AvatarCtrlEffectController.ControllerDic.Clear();
    }

    protected AvatarAppearance StartPreview(AvatarAppearanceData data = null)
    {
        mCamera = PreviewScene.CreateMainCamera();
        AvatarAppearance avatar = PreviewScene.CreateAvatar("Hero", new GameObject("Stage").transform);
        PreviewScene.CreateUpdater(avatar, data ?? PreviewScene.CreateAvatarData());
        EngineHost.RunFrame(0f);
        return avatar;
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

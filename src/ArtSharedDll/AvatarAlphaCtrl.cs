/*
 * Fades an avatar out: after Init with its material and renderers and a call to Play, each Update
 * lowers the alpha of the avatar material and the shadow material by dt/FadeTime, and when alpha
 * reaches 0 it stops and disables both renderers. Reset stops the fade and restores alpha 1 and
 * visibility. Any of the three references may be null and is then skipped.
 */
using UnityEngine;

namespace ArtSharedDll
{
    // 角色淡出：角色材质和阴影的透明度从 1 到 0，结束后隐藏
    public class AvatarAlphaCtrl
    {
        public const float FadeTime = 1f;

        private Material mAvatarMaterial;
        private Renderer mAvatarRenderer;
        private Renderer mShadowRenderer;
        private float mAlpha = 1f;
        private bool mPlaying = false;

        public void Init(Material avatarMaterial, Renderer avatarRenderer, Renderer shadowRenderer)
        {
            mAvatarMaterial = avatarMaterial;
            mAvatarRenderer = avatarRenderer;
            mShadowRenderer = shadowRenderer;
        }

        public void Play()
        {
            // Alpha is left as it is here: after a finished fade, Reset must come first, or the
            // next Update finds alpha 0 and hides again at once.
            mPlaying = true;
        }

        public void Update(float dt)
        {
            if (!mPlaying) return;
            // With dt 0.4, alpha goes 1, 0.6, 0.2, then max(0, -0.2) = 0, hiding the avatar on the
            // third update.
            SetAlpha(Mathf.Max(0f, mAlpha - dt / FadeTime));
            if (mAlpha > 0f) return;
            mPlaying = false;
            SetVisible(false);
        }

        public void Reset()
        {
            mPlaying = false;
            SetAlpha(1f);
            SetVisible(true);
        }

        private void SetAlpha(float alpha)
        {
            mAlpha = alpha;
            if (mAvatarMaterial != null) mAvatarMaterial.color = WithAlpha(mAvatarMaterial.color, alpha);
            // Renderer.material gives this renderer its own material instance in Unity, so only
            // this shadow changes.
            if (mShadowRenderer != null) mShadowRenderer.material.color = WithAlpha(mShadowRenderer.material.color, alpha);
        }

        /// <summary>
        /// Color is a struct, so the changed copy has to be assigned back to the material to take
        /// effect.
        /// </summary>
        private static Color WithAlpha(Color c, float alpha)
        {
            c.a = alpha;
            return c;
        }

        private void SetVisible(bool visible)
        {
            if (mAvatarRenderer != null) mAvatarRenderer.enabled = visible;
            if (mShadowRenderer != null) mShadowRenderer.enabled = visible;
        }
    }
}

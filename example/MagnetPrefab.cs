using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// The magnet prefab as its asset holds it: tagged "Magnet", a Rigidbody, a SphereCollider, the
/// Magnet with its flight and impact sounds, and the radius effect as a child. An asset is not in
/// the scene: it is kept under an inactive root, so it takes no part, and Instantiate copies the
/// magnet itself, which is active.
/// </summary>
public static class MagnetPrefab
{
    public static GameObject Build(string name)
    {
        var asset = new GameObject(name + " (asset)");
        asset.SetActive(false);

        var go = new GameObject(name) { tag = "Magnet" };
        go.transform.SetParent(asset.transform, false);
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.5f;
        go.AddComponent<MeshRenderer>();
        var magnet = go.AddComponent<Magnet>();
        magnet.flightAudioSource = go.AddComponent<AudioSource>();
        magnet.impactAudioSource = go.AddComponent<AudioSource>();
        magnet.flightLoopSound = new AudioClip("magnet flight loop", 1f);
        magnet.impactMetalSounds = new[] { new AudioClip("magnet metal impact", 0.3f) };
        magnet.impactWallSounds = new[] { new AudioClip("magnet wall impact", 0.3f) };

        var vfx = new GameObject("Radius VFX");
        vfx.transform.SetParent(go.transform, false);
        magnet.radiusVFX = vfx.AddComponent<VisualEffect>();
        return go;
    }
}

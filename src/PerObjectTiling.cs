/*
 * Sets texture tiling and offset on one renderer through a cached MaterialPropertyBlock, leaving
 * the shared material unchanged; values are pushed only on enable and on inspector edits.
 */
using UnityEngine;


[ExecuteAlways]
[RequireComponent(typeof(Renderer))]
public class PerObjectTiling : MonoBehaviour
{
    public Vector2 tiling = Vector2.one;
    public Vector2 offset = Vector2.zero;

    private MaterialPropertyBlock mpb;

    // Чтобы не создавать строки каждый кадр:
    static readonly int MainTexST = Shader.PropertyToID("_MainTex_ST");
    static readonly int BaseMapST = Shader.PropertyToID("_BaseMap_ST");

    void OnEnable() { Apply(); }
    void OnValidate() { Apply(); }

    void Apply()
    {
        var r = GetComponent<Renderer>();
        if (mpb == null) mpb = new MaterialPropertyBlock();

        // Reading the current block first keeps this renderer's other overrides when it is written
        // back.
        r.GetPropertyBlock(mpb);

        // Формат _ST: (Tiling.x, Tiling.y, Offset.x, Offset.y)
        Vector4 tilingOffset = new Vector4(tiling.x, tiling.y, offset.x, offset.y);
        mpb.SetVector(MainTexST, tilingOffset); // Built-in/Standard
        mpb.SetVector(BaseMapST, tilingOffset); // URP Lit

        r.SetPropertyBlock(mpb);
    }
}

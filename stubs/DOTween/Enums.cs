// Replacement for DOTween's enums and delegates: working, for running the game's scripts without the package.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InExpo, OutExpo,
        OutElastic,
        InBack, OutBack, InOutBack,
        OutBounce,
        Flash
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public enum UpdateType { Normal, Late, Fixed }

    public enum AxisConstraint { None }
}

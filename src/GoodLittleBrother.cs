using UnityEngine;
using Engine.Dialog;
using Engine.Utility;

/// <summary>
/// Good Little Brother
/// Unlike the green little brothers, this little brother will wait patiently for the player to do something.
/// </summary>
public class GoodLittleBrother : ChattableNPC {
    private UISpriteAnimation _anim;

    protected override void Awake() {
        base.Awake();
        // Takes the first animation found anywhere under this object; one must exist or indexing
        // fails.
        _anim = Misc.GetComponentsInChildrenRecursive<UISpriteAnimation>(gameObject)[0];
    }

    public override void OnSpeak(bool isSpeaking) {
        base.OnSpeak(isSpeaking);

        // Fast frames while talking, slow idle frames otherwise.
        _anim.framesPerSecond = isSpeaking ? 9 : 2;
    }
}

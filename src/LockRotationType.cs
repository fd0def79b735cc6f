/// <summary>
/// Selects what LockRotation pins the rotation to on each LateUpdate.
/// </summary>
public enum LockRotationType
{
    startRotation, inspectorRotation, facingCamera
}

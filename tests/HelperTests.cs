/*
 * Exercises small scene components one at a time on bare game objects; only the last test boots
 * the full game through Play. Make and Add build the objects. Add fills serialized fields while
 * the object is inactive, so the component already has them when it wakes. Each test then advances
 * the clock with Run and checks transforms, colours, text or whether the object has been
 * destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The scene helpers of job 17, each on an object of its own.</summary>
public class HelperTests : GameTest
{
    /// <summary>
    /// Adds the component to an active object, so it wakes at once with its fields unset; use Add
    /// when fields must be in place first.
    /// </summary>
    private static T Make<T>(string name = "Helper") where T : Component => new GameObject(name).AddComponent<T>();

    /// <summary>Sets the fields before the component wakes, as a scene load does.</summary>
    private static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        // Deactivating first holds back the component's wake and enable callbacks until every
        // field pair below is set.
        go.SetActive(false);
        T c = go.AddComponent<T>();
        // fields alternates name and value, so the loop steps by two; an odd count would index
        // past the end.
        for (int i = 0; i < fields.Length; i += 2)
            Scenes.Set(c, (string)fields[i], fields[i + 1]);
        go.SetActive(true);
        return c;
    }

    [Fact]
    public void DestroyAfterTime_counts_down_in_text_fades_moves_and_destroys()
    {
        var go = new GameObject("Timer");
        Text text = go.AddComponent<Text>();
        Image image = go.AddComponent<Image>();
        var timer = go.AddComponent<DestroyAfterTime>();
        Scenes.Set(timer, "_WayOfHandling", DestroyAfterTimeType.showInBoth);
        Scenes.Set(timer, "_Txt", text);
        Scenes.Set(timer, "_Img", image);
        Scenes.Set(timer, "_MovementVector", new Vector3(2, 0, 0));
        // With a 2 s timer, after 1 s the text shows the remaining second as "01.00", alpha is
        // half, and at 2 units per second the object has moved 2 units.
        timer.SetTimer(2f);
        Run(1f);
        Assert.Equal("01.00", text.text);
        Assert.Equal(0.5f, image.color.a, 2);
        Assert.Equal(2f, go.transform.position.x, 1);
        // The extra 0.05 s past the end gives the destroy a frame to happen; Unity's == makes a
        // destroyed object compare equal to null.
        Run(1.05f);
        Assert.True(go == null);
    }

    [Fact]
    public void AnimatorDisableWhenFinished_events_disable_and_destroy_itself_or_its_target()
    {
        var helper = Make<AnimatorDisableWhenFinished>();
        var target = new GameObject("Target");
        Scenes.Set(helper, "_TargetGameObject", target);
        helper.Evt_DisableTargetObject();
        Assert.False(target.activeSelf);
        helper.Evt_DestroyTargetObject();
        // Destroy and the next-frame disable are both deferred, so the helper is still active
        // right after; two frames let both take effect.
        helper.Evt_DisableObjectNextFrame();
        Assert.True(helper.gameObject.activeSelf);
        Run(2 * Frame);
        Assert.True(target == null);
        Assert.False(helper.gameObject.activeSelf);

        var other = Make<AnimatorDisableWhenFinished>();
        other.Evt_DestroyNextFrame();
        Run(2 * Frame);
        Assert.True(other == null);
    }

    [Fact]
    public void Rotation_helpers_lock_turn_and_follow()
    {
        var locked = Make<LockRotation>();
        Run(Frame);
        locked.transform.Rotate(0, 0, 45);
        Run(Frame);
        // A rotation applied by hand is undone on the next frame; only SetRotation changes the
        // kept rotation: 90 degrees about z turns up from (0, 1) to (-1, 0).
        Assert.Equal(Quaternion.identity.w, locked.transform.rotation.w, 3);
        locked.SetRotation(Quaternion.Euler(0, 0, 90));
        Run(Frame);
        Assert.Equal(new Vector3(-1, 0), locked.transform.up);

        var spinner = Make<RotateObject>();
        Scenes.Set(spinner, "_Speed", 90f);
        Scenes.Set(spinner, "_UseTimeScale", false);
        // Time is stopped, so the spinner turns only because _UseTimeScale is false: 90 degrees
        // per second for 1 s takes up to (-1, 0).
        GameLogic.StopTimescale();
        Run(1f);
        Assert.Equal(new Vector3(-1, 0), spinner.transform.up);

        var source = new GameObject("Source", typeof(RectTransform));
        source.transform.position = new Vector3(1, 2);
        ((RectTransform)source.transform).sizeDelta = new Vector2(30, 40);
        var target = new GameObject("Target", typeof(RectTransform));
        // The positioner sits on the source and copies its position, and with _OverwriteRect its
        // size, onto the target.
        Add<UIPositioner>(source, "_Target", target.transform, "_OverwriteRect", true);
        Run(Frame);
        Assert.Equal(new Vector3(1, 2), target.transform.position);
        Assert.Equal(new Vector2(30, 40), ((RectTransform)target.transform).sizeDelta);
    }

    [Fact]
    public void Canvas_insets_only_on_iPhone_X_and_the_version_label_shows_the_name()
    {
        // The test expects insets of 35 at the bottom and 25 at the top for this model; finally
        // restores "PC" so later tests see a plain device.
        SystemInfo.deviceModel = "iPhone10,3";
        try
        {
            var go = new GameObject("Canvas", typeof(RectTransform));
            var container = (RectTransform)go.transform;
            Add<ScaleCanvasToIPhoneX>(go, "_UIContainer", container);
            Assert.Equal((new Vector2(0, 35), new Vector2(0, -25)), (container.offsetMin, container.offsetMax));
        }
        finally
        {
            SystemInfo.deviceModel = "PC";
        }

        var label = Make<Text>("Version");
        Add<GetVersion>(label.gameObject, "_VersionName", "v2");
        Assert.Equal("v2", label.text);
        // VersionName is static, so the value set here outlives this component.
        Assert.Equal("v2", GetVersion.VersionName);
    }

    [Fact]
    public void Projectiles_fly_to_their_target_or_along_their_up_axis_and_go()
    {
        var tracer = Make<VisualProjectile>();
        // SetTarget returns the flight time, 0.045 for 3 units; three frames (0.05 s) exceed it,
        // and one more frame removes the tracer.
        Assert.Equal(0.045f, tracer.SetTarget(new Vector3(3, 0)));
        Run(3 * Frame);
        Assert.Equal(new Vector3(3, 0), tracer.transform.position);
        Run(Frame);
        Assert.True(tracer == null);

        // The rotation points the bullet's up axis along +x; after 1 s it is about 1 unit along
        // it, and it is gone by just over 5 s.
        var bullet = UnityEngine.Object.Instantiate(Make<EnemyProjectile>(), Vector3.zero, Quaternion.LookRotation(Vector3.forward, Vector3.right));
        Run(1f);
        Assert.Equal(1f, bullet.transform.position.x, 1);
        Run(4.1f);
        Assert.True(bullet == null);
    }

    [Fact]
    public void Weapon_model_shoots_a_flash_and_a_tracer_from_its_muzzle()
    {
        // The full game is booted because the flash and tracer come from the player's weapon
        // model; the tracer points up toward (0, 5) and the flash is gone by 0.4 s.
        Play();
        Player.SetWeapon(Pistol(), 3);
        Player.ShootInto(new Vector3(0, 5));
        Assert.NotNull(Find("MuzzleFlash(Clone)"));
        Transform tracer = Find("PistolTracer(Clone)").transform;
        Assert.True(Vector3.Dot(tracer.up, Vector3.up) > 0.9f);
        Run(0.1f);
        Assert.Equal(new Vector3(0, 5), tracer.position);
        Run(0.3f);
        Assert.Null(Find("MuzzleFlash(Clone)"));
    }
}

/*
 * Controls one ball: Init or InitGoldenBall holds it still, Throw launches it, and SwitchToOldBall
 * or DestroyBall retires it. Player balls play sounds and react to hitting the win box. Balls
 * thrown with isPlayerBall false are shadow balls and skip both. A perfect-shot event from
 * WinBoxTrigger moves each enabled ball to the Default layer, which keeps SwitchToOldBall from
 * moving it to OldBall.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    public bool IsDestroyed;
    public bool IsInPortal { get; set; }
    public GameObject TargetPortal { get; set; }

    [SerializeField]
    private Texture2D[] ballTextures;
    [SerializeField]
    private ParticleSystem particleSystem;

    private Rigidbody myRigidbody;
    private Renderer myRenderer;
    private bool isActive = false;

    private bool isShadowBall = false;

    private bool isPerfectShot = false;

    void Awake()
    {
        myRigidbody = GetComponent<Rigidbody>();
        myRenderer = GetComponent<Renderer>();

        if (ballTextures.Length > 0)
        {
            // Random.Range over ints excludes the upper bound, so with 3 textures the index is 0,
            // 1 or 2.
            int textureIndex = Random.Range(0, ballTextures.Length);
            myRenderer.material.SetTexture("_Diffuse", ballTextures[textureIndex]);
        }

        // Stays true from Awake until SwitchToOldBall clears it.
        isActive = true;
    }

    void OnEnable()
    {
        // Every enabled ball listens to this static event, so one perfect shot marks all of them,
        // not only the ball that scored.
        WinBoxTrigger.OnPerfectShotTrigger += HandleOnPerfectShotTrigger;
    }

    void OnDisable()
    {
        WinBoxTrigger.OnPerfectShotTrigger -= HandleOnPerfectShotTrigger;
    }

    void HandleOnPerfectShotTrigger()
    {
        isPerfectShot = true;
        gameObject.layer = LayerMask.NameToLayer("Default");
    }

    public void InitGoldenBall()
    {
        // A kinematic body without gravity stays in place until Throw turns physics back on.
        myRigidbody.isKinematic = true;
        myRigidbody.useGravity = false;

        StopParticleSystem();
    }

    public void Init(Color32 color)
    {
        myRigidbody.isKinematic = true;
        myRigidbody.useGravity = false;

        myRenderer.material.color = color;

        StopParticleSystem();
    }

    public void Throw(Vector3 force, bool isPlayerBall = true)
    {
        myRigidbody.isKinematic = false;
        myRigidbody.useGravity = true;
        // AddForce with its default force mode applies the vector over the next physics step.
        myRigidbody.AddForce(force);

        particleSystem.Play();

        isShadowBall = !isPlayerBall;

        if (isPlayerBall)
        {
            SoundController.Instance.PlaySound(SoundController.SoundType.BallSpawn, Vector3.zero);
        }
    }

    public void SwitchToOldBall()
    {
        isActive = false;

        // A perfect-shot ball keeps the Default layer that HandleOnPerfectShotTrigger gave it.
        if (isPerfectShot == false)
        {
            gameObject.layer = LayerMask.NameToLayer("OldBall");
        }

        StopParticleSystem();
    }

    public void DestroyBall()
    {
        // Sets IsDestroyed after retiring the ball; the GameObject itself stays in the scene.
        SwitchToOldBall();
        IsDestroyed = true;
    }

    public bool IsBallActive()
    {
        return isActive;
    }

    public void StopParticleSystem()
    {
        particleSystem.Stop();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Shadow balls and retired balls make no box sound.
        if (isShadowBall || !isActive) return;

        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("WinBoxCollider"))
        {
            // Passes this ball's velocity, which the box collider needs no Rigidbody for.
            SoundController.Instance.PlaySound(SoundController.SoundType.BallHitBox, myRigidbody.velocity);
        }
    }
}

/*
 * Traces a rectangle's outline with particles: eight emitters, two per corner, each moved by a
 * tween along an edge toward a neighbouring corner, and the first emitter's tween ending stops
 * them all.
 */
using UnityEngine;

public class FrameParticle : MonoBehaviour
{
    public ParticleSystem[] particles;

    private bool destroy = false;

    private void Awake()
    {
        // Only the first tween reports completion; Play gives all eight the same duration.
        particles[0].GetComponent<TweenPosition>().onFinished = new UITweener.OnFinished( OnEffectFinish );
    }

    public void Play(Vector3 position, Vector2 size, Color color, float time = 1, bool destroy = false)
    {
        this.destroy = destroy;
        transform.localPosition = new Vector3(position.x, position.y, -5f);
        float left = -size.x * 0.5f;
        float right = size.x * 0.5f;
        float top = size.y * 0.5f;
        float bottom = -size.y * 0.5f;
        Vector2[] points = new Vector2[] { new Vector2(left, top), new Vector2(right, top), new Vector2(right, bottom), new Vector2(left, bottom) };
        // 粒子展开
        gameObject.active = true;
        for (var i = 0; i < 8; i++)
        {
            var tween = particles[i].GetComponent<TweenPosition>();
            tween.Reset();
            tween.duration = time;
            particles[i].transform.localPosition = tween.from = points[i / 2];
            // Corners run top-left, top-right, bottom-right, bottom-left. Even i moves to the
            // previous corner and odd i to the next; the + 4 and % 4 turn -1 into 3, so i = 0
            // moves from top-left to bottom-left.
            tween.to = points[((i / 2 + (i % 2 == 0 ? -1 : 1)) % 4 + 4) % 4];
            particles[i].gameObject.active = true;
            particles[i].startColor = color;
            // Particles live one second longer than the tween runs.
            particles[i].startLifetime = time + 1;
            tween.Play(true);
            particles[i].Play();
        }
    }

    private void OnEffectFinish( UITweener tp )
    {
        if ( tp.direction == AnimationOrTween.Direction.Forward )
        {
            foreach ( var p in particles )
            {
                p.Stop();
            }

            if ( destroy )
            {
                // The 2 s delay keeps particles already emitted on screen after the emitters stop.
                Destroy( gameObject, 2 );
            }
        }
    }
}

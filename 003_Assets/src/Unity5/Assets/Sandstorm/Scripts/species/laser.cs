/*
 * Renders a beam from this object toward targetPosition in local space, also running in edit mode.
 * The main line eases its width in while firing and out when stopped. The extra renderers in lines
 * are redrawn every frame as jagged strands along the beam. SetFiring toggles those strands and
 * the origin and destination particle systems, and LateUpdate animates everything. Outside play
 * mode, dt is fixed at 0.16 and SetFiring is reapplied every frame, so toggling firing in the
 * Inspector previews the effect.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Laser : MonoBehaviour 
{
	public LineRenderer line;
	public List<LineRenderer> lines = new List<LineRenderer>();
	
	public float segmentLenght = 0.5f;


	public float amplitude = 0.25f;
	public float colorChangeSpeed = 1.0f;

	public float startLineWidth = 0.1f;
	public float endLineWidth = 0.1f;

	public float hideLaserSpeed = 2.0f;


	public ParticleSystem originParticles;
	public ParticleSystem destinationParticles;

	public Color color_1;
	public Color color_2;
	
	private float startWidth;
	private float endWidth;


	public Vector3 targetPosition;
	
	void Start () 
	{
		
		// Starting at zero width keeps the main line disabled in LateUpdate until startWidth grows
		// past 0.01.
		line.SetWidth( 0.0f, 0.0f);
		
		int linesCount = lines.Count;
		
		for( int i = 0; i < linesCount; ++i )
		{
			lines[i].enabled = false;
		}
		
	}
	
	public void SetFiring( bool _firing )
	{
		
		firing = _firing;
		
		int linesCount = lines.Count;
		
		if( firing == true )
		{
			
			for( int i = 0; i < linesCount; ++i )
			{
				lines[i].enabled = true;
			}

			// Each system is started only if it is not already playing, so repeated calls, such as
			// the per-frame call in edit mode, do not restart the particles.
			if( destinationParticles != null && destinationParticles.isPlaying == false )
			{
				destinationParticles.Play( true );
			}
			
			if( originParticles != null && originParticles.isPlaying == false )
			{
				originParticles.Play( true );
			}

		}
		else
		{
			
			for( int i = 0; i < linesCount; ++i )
			{
				lines[i].enabled = false;
			}
			
			if( destinationParticles != null && destinationParticles.isPlaying == true )
			{
				destinationParticles.Stop( true );
			}
			
			if( originParticles != null && originParticles.isPlaying == true )
			{
				originParticles.Stop( true );
			}

		}
		
	}
	
	public void SetTarget( Vector3 pos )
	{
		targetPosition = pos;
	}
	
	public bool firing;
	
	void LateUpdate () 
	{
		
		float dt = Time.deltaTime;
		
		if( Application.isPlaying == false )
		{
			dt = 0.16f;
			SetFiring( firing );
		}
		
		// This uses the width from the previous frame, so the line appears one frame after growth
		// begins and hides once it has faded below 0.01.
		line.enabled = (startWidth > 0.01f);
		
		if (firing) 
		{
			
			// The lerp factor is dt·10: at 60 fps that is about 0.17 per frame, while the
			// edit-mode dt of 0.16 gives 1.6, which Lerp clamps so the width snaps at once.
			startWidth = Mathf.Lerp( startWidth, startLineWidth, dt * 10.0f );
			endWidth = Mathf.Lerp( endWidth, endLineWidth, dt * 10.0f );
			
			line.SetWidth( startWidth, endWidth);
			
			Vector3 target = targetPosition;
			target = transform.InverseTransformPoint( target );
			
			// Only vertex 1 is written; vertex 0 keeps whatever the renderer already holds.
			line.SetPosition (1, target);
			
			// The sine is mapped into 0..1, so with colorChangeSpeed 1 the colour swings from
			// color_1 to color_2 and back every 2 seconds.
			Color color = Color.Lerp (color_1, color_2, (Mathf.Sin( Time.time * colorChangeSpeed * Mathf.PI ) + 1.0f) * 0.5f);
			
			line.SetColors (color, color );
			
			Vector3 dir = target;
			float length = dir.magnitude;
			dir.Normalize();
			
			// Example: length 3 with segmentLenght 0.5 gives 6 vertices at distances 0 to 2.5.
			// Every vertex except the first gets random jitter, so a strand can stop up to one
			// segment short of the target.
			int segments = (int)(length / segmentLenght);
			
			Vector3 randomVector = Vector3.zero;
			
			if( segments > 0 )
			{
				
				int amount = lines.Count;
				
				for( int j = 0; j < amount; ++j )
				{
					
					LineRenderer l = lines[j];
					
					l.SetVertexCount( segments );
					
					for( int i = 0; i < segments; ++i ) 
					{
						
						if (i == 0) 
						{
							l.SetPosition( i, Vector3.zero);
						} 
						else 
						{
							
							randomVector.x = Random.Range( -amplitude, amplitude );
							randomVector.y = Random.Range( -amplitude, amplitude );
							randomVector.z = Random.Range( -amplitude, amplitude );
							
							Vector3 pos = (dir * segmentLenght * i)+ randomVector;
							l.SetPosition( i, pos );
							
						}
						
					}

				}
				
			}
			else
			{
				
				// When the beam is shorter than one segment, the strands are hidden and stay
				// hidden until SetFiring(true) runs again.
				int amount = lines.Count;
				
				for( int j = 0; j < amount; ++j )
				{
					lines[j].enabled = false;
				}

			}
			
			if( destinationParticles != null )
			{
				destinationParticles.transform.position = targetPosition;
				destinationParticles.transform.LookAt( transform.position );
			}

			
		} 
		else 
		{
			
			// Only startWidth is eased down, and it is applied to both ends. hideLaserSpeed 2 at
			// 60 fps shrinks it about 3% per frame, and the strands were already disabled by
			// SetFiring(false).
			startWidth = Mathf.Lerp( startWidth, 0.0f, dt * hideLaserSpeed );
			line.SetWidth( startWidth, startWidth);
			
		}
		
		
	}
	
}

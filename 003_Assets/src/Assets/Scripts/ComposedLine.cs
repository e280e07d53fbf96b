/*
 * Draws a line from a start point to an end point as a chain of LineRenderer segments, with an
 * optional head sprite placed at the end and turned to face along the line. Start caches the
 * texture and head widths that SetLocations later uses, so it has to run first. SetLocations
 * spaces the segments evenly and sets each one's texture offset and scale so the pattern carries
 * on across the joins. Update scrolls every segment's texture offset by the elapsed time.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComposedLine : MonoBehaviour
{
      public UITexture head;
      public List <LineRenderer> sections = new List<LineRenderer>();
      private float textureLength = 1.0f;
      private float headSize;
      private float offset;
      
      void Start()
      {     
            if (sections.Count > 0)
            {
                  textureLength = sections[0].material.mainTexture.width; 
            }

            if (head != null)
            {
                  headSize = head.mainTexture.width;
            }

            else
            {
                  headSize = 0.0f;
            }
      }
      void Update()
      { 
            // This running offset is where the first segment's texture starts when SetLocations is
            // next called.
            offset -= Time.deltaTime; 
            for(int i=0;i<sections.Count;i++) 
            {     
                  LineRenderer line = sections[i];
                  Vector2 q = line.material.mainTextureOffset;
                  q.x -=  Time.deltaTime;
                  line.material.mainTextureOffset = q;
            } 
      } 
      public void SetLocations(Vector3 start, Vector3 end)
      {
            var diff = end - start;

            // The head's width is taken off, so the segments stop short of the end. For example, a
            // distance of 10, a head of 2 and 4 sections gives segments 2 long covering 0 to 8.
            var length = diff.magnitude - headSize;
            var size = length / sections.Count;

            diff.Normalize(); 

            if (head != null)
            {
            head.transform.localPosition = end;
            // This converts radians to degrees. For example, a direction of (0,1) gives 90.
            float angle = (float) 57.29578f * Mathf.Atan2 (diff.y, diff.x);
            Debug.Log ("ANGLE -> " + angle);
            Quaternion quaternion = head.transform.localRotation;
            var euler = quaternion.eulerAngles;
            euler.z = angle;
            quaternion.eulerAngles = euler;

            head.transform.localRotation = quaternion;            
            
            }
            float o = offset;
            for (int i = 0; i < sections.Count; i++)
            {
            	LineRenderer line = sections[i];
            	line.SetPosition(0, start + diff * i * size);
            	line.SetPosition(1, start + diff * (i + 1) * size);
            	Vector2 q = line.material.mainTextureOffset;
            	q.x = o;
            	line.material.mainTextureOffset = q;
            	q = line.material.mainTextureScale;
            	// The texture repeats size/textureLength times along this segment.
            	q.x = size / textureLength;
            	line.material.mainTextureScale = q;
            	// Adding the leftover part of a repeat lets the next segment carry on the pattern.
            	// For example, a size of 2.5 with a textureLength of 1 adds 0.5. The loop below
            	// keeps the value at 1 or less.
            	o += (size % textureLength) / textureLength;
            	while (o > 1)
            		o--;
            }
      }
}

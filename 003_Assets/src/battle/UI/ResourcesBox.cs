/*
 * Stacks ResourceSupport lines created from a prefab into a centred horizontal row with fixed
 * spacing. Each line is tilted 5 degrees.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourcesBox: MonoBehaviour {

    public enum EResourceTypes{NORMAL=0, HEALTH_ICON=1}
    public GameObject resourcePrefab;
    public int spacing = 10;
    List<ResourceSupport> resources = new List<ResourceSupport>();

    public ResourceSupport AddResource(EResourceTypes type)
    {   
        GameObject go = null;
        switch( type)
        {
            case EResourceTypes.NORMAL:
                go = NGUITools.AddChild(gameObject, resourcePrefab);
                break;
            case EResourceTypes.HEALTH_ICON:
                go = NGUITools.AddChild(gameObject, resourcePrefab);
                // The health variant swaps the icon to the life sprite and tints it red. The
                // normal variant keeps the prefab's look.
                ResourceSupport rs = go.GetComponent<ResourceSupport>();
                if( rs != null)
                {
                    rs.SetIcon("icon_life");
                    rs.icon.color = Color.red;
                }
                
                break;
        }
        if( go!=null)
        {
            ResourceSupport resourcesupport = go.GetComponent<ResourceSupport>();
            if( resourcesupport != null)
            {
                // Only children that carry a ResourceSupport are tracked, and only tracked
                // children are laid out.
                resources.Add( resourcesupport);
            }
            return resourcesupport;
        }
        return null;
        
    }

    public void Reshape(bool reshapeChilds=true)
    {
        //distributing
        int totalSize = 0;
        int resourcesCount = resources.Count;
        
        for(int i=0; i<resourcesCount; i++)
        {
            if(reshapeChilds)
            {
                // Children are reshaped first, so their sizes are current before the row is
                // measured.
                resources[i].Reshape();
            }
            
            totalSize += resources[i].GetSize();          
        }
        // With an empty list the placement loop does not run, so nothing moves.
        totalSize += (resourcesCount-1) * spacing;

        //Place resources
        Vector3 pos = Vector3.left * (totalSize/2) ;
        for(int i=0; i<resourcesCount; i++)
        {
            ResourceSupport rs = resources[i];
            // Each line is placed at its own centre. With sizes 100 and 60 and spacing 10, the
            // total is 170, the start is -85, the centres are -35 and 55, and the gap between them
            // is 10.
            rs.transform.localPosition =  pos + Vector3.right * (float)rs.GetSize()/2.0f ;
            rs.transform.localRotation = Quaternion.Euler( 0,0, 5);
            pos.x += (rs.GetSize() + spacing); 
        }
    }

}

using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Clase de control de la ventana del minimapa
/// </summary>
public class WorldMinimapController : MonoBehaviour
{
	// variables editables desde el editor

	/// <summary>
	/// Puntos nodo del mapa
	/// </summary>
	public GameObject startNode;
	public UISprite startNodeSprite;
	public GameObject endNode;
	public UISprite endNodeSprite;
	public GameObject ship;
	int shipProgress;
	public GameObject pointPrefab;
	public Material lineMaterial;

	// datos de los elementos creados del salto
	GameObject[] pointNodes = new GameObject[0];
	GameObject[]hazardSignals;


	
	void OnDestroy()
	{
		pointPrefab = null;
		startNodeSprite = null;
		endNode = null;
		endNodeSprite = null;
		ship = null;
		lineMaterial = null;
		pointNodes = null;
		hazardSignals = null;
	}


	// método de ventana abierta (desde el trigger)
	public void Show()
	{
		gameObject.SetActive(true);
	}

	// método de ventana cerrada
	public void Hide()
	{
		gameObject.SetActive(false);
		// si hemos llegado a destino reseteamos la ruta
		if (shipProgress > 95) {
			Reset();
		}
	}

	void ClearJump()
	{
		if (pointNodes != null) {
			int count = pointNodes.Length;
			for (int i=0; i<count; ++i) {
				if (pointNodes[i] != null) {
					NGUITools.Destroy(pointNodes[i]);
				}
			}
			// Nulling the arrays makes a second call do nothing.
			pointNodes = null;
		}

		if (hazardSignals != null) {
			int count = hazardSignals.Length;
			for (int i=0; i<count; ++i) {
				if (hazardSignals[i] != null) {
					NGUITools.Destroy(hazardSignals[i]);
				}
			}
			hazardSignals = null;
		}
	}


	public void SetupJump(string nodeFromSku, string nodeToSku, int stepsCount, int startingStep, List<string> hazardSkus)
	{
		// Puts the ship back at the start, so a new route never inherits the old progress.
		Reset();

		// icono de inicio de la ruta
		// en caso de que tenga hangar se utiliza el icono correspondiente
		startNodeSprite.spriteName = InstanceManager.WorldMapManager.HasHangar( nodeFromSku ) ? "map_city_hangar" : "map_city";

		// icono de final de la ruta
		endNodeSprite.spriteName = InstanceManager.WorldMapManager.HasHangar( nodeToSku ) ? "map_city_hangar" : "map_city";

		// Destroys the previous jump's points and hazards before new ones are created.
		ClearJump();
		float startXPos = startNode.transform.localPosition.x;
		// This is the full X span from start to end; it is divided per step below.
		float distXPosPerStep = endNode.transform.localPosition.x - startXPos;

		GameObject parentObject = gameObject;
		Transform parentTransf = parentObject.transform;

		// creamos los puntos de la ruta
		pointNodes = new GameObject[stepsCount - 1];
		// A span of 400 with 4 steps gives step 100, and points at 100, 200 and 300 past the
		// start.
		float step = distXPosPerStep / stepsCount;	// 4 saltos implicaría 3 nodos entre inicio y fin
		float pointNodeSize = 10;
		WorldMap2DNodeView script = null;

		Transform pointTransf;
		for (int i=0; i<(stepsCount-1); ++i) {
			GameObject pointNode = NGUITools.AddChild(parentObject, startNode);
			pointNode.name = "pointNode";
			pointTransf = pointNode.transform;

			// lo colocamos a la misma altura que el inicio y el final
			pointTransf.localPosition = startNode.transform.localPosition;

			// lo colocamos en la posición correspondiente
			float xPos = step * (i+1);
			pointTransf.localPosition += new Vector3(xPos, 0, 0);

			// lo hacemos más pequeño
			pointTransf.localScale -= new Vector3(0.5f, 0.5f, 0.5f);
			script = pointNode.GetComponent<WorldMap2DNodeView>();
			script.nodeTypeSprite.spriteName = "pagination_fill";

			// guardamos el tamaño del nodo teniendo en cuenta el escalado
			pointNodeSize = (script.nodeTypeSprite.localSize.x / 2) * pointTransf.localScale.x;

			// guardamos los punto creados
			pointNodes[i] = pointNode;
		}

		// peligros de la ruta
		if (hazardSkus != null) {
			int hazardsCount = hazardSkus.Count;
			hazardSignals = new GameObject[hazardsCount];
			// usamos unas variables para evitar repetir las operaciones en el for
			GameObject hazardSignal;
			Transform hazardTransf;
			ResourcesCatalog resourcesCatalog = InstanceManager.ResourcesCatalog;
			float posRangeMin, posRangeMax;
			Vector3 startNodePos = startNode.transform.localPosition;
			for (int i=0; i<hazardsCount; ++i) {
				if (!string.IsNullOrEmpty(hazardSkus[i])) {
					hazardSignal = resourcesCatalog.CreateWorldMapHazardSignal(hazardSkus[i], true, false, null);
					if (hazardSignal != null) {
						hazardTransf = hazardSignal.transform;
						hazardTransf.parent = parentTransf;
						hazardSignal.name = "hazard";

						// calculamos el rango de X por donde se moverá la señal dependiendo del punto en el que está
						if( i == 0 ) {
							posRangeMin = startNodePos.x + ( startNodeSprite.localSize.x / 2 );
							if( stepsCount == 1 ) {
								posRangeMax = endNode.transform.localPosition.x - ( endNodeSprite.localSize.x / 2 );
							} else {
								posRangeMax = pointNodes[i].transform.localPosition.x - pointNodeSize;
							}
						} else if( i == (hazardsCount - 1) ) {
							posRangeMin = pointNodes[i-1].transform.localPosition.x + pointNodeSize;
							posRangeMax = endNode.transform.localPosition.x - ( endNodeSprite.localSize.x / 2 );
						} else {
							posRangeMin = pointNodes[i-1].transform.localPosition.x;
							posRangeMax = pointNodes[i].transform.localPosition.x;
						}

						// colocamos la señal en el punto intermedio del rango calculado
						hazardTransf.localPosition = new Vector3( posRangeMin + ( (posRangeMax - posRangeMin) / 2 ), startNodePos.y, startNodePos.z );

						hazardTransf.localScale = Vector3.one;
					}
					
					// Slots stay null for empty skus or failed creation; ClearJump skips them.
					hazardSignals[i] = hazardSignal;
				}
			}
		}
	}

	void Reset()
	{
		shipProgress = 0;
		ship.transform.localPosition = startNode.transform.localPosition;
	}


	void Start()
	{
		LineRenderer line = gameObject.AddComponent<LineRenderer>();
		if (line != null) {
			line.material = lineMaterial;
			line.material.color = WorldMap2DView.accessibleColor;
			line.SetWidth(0.01f, 0.01f);
			line.SetVertexCount(2);

			// calculamos la dirección de la línea
			Vector3 startPos = startNode.transform.localPosition;
			Vector3 endPos = endNode.transform.localPosition;
			startPos.z = endPos.z = 1;                                           // Inicio y fin del camino por encima de los elementos del mapa
			startPos = startPos + new Vector3(startNodeSprite.localSize.x / 2, 0, 0);          // Le quitamos media anchura del elemento, para que la linea salga del borde
			endPos = endPos - new Vector3(endNodeSprite.localSize.x / 2, 0, 0);

			line.SetPosition(0, startPos);
			line.SetPosition(1, endPos);
			// Local space matches the localPosition values used for both ends.
			line.useWorldSpace = false;
		}

		Reset();
	}


	// calcula la posición en el sistema de coordenadas del canvas de la ventana a partir del porcentaje
	public void SetProgressPercent(int progress)
	{
		// Progress only increases. Lower values are ignored until Reset.
		if (progress > shipProgress) {
			shipProgress = progress;
			Vector3 vectorFinal = endNode.transform.localPosition - startNode.transform.localPosition;
			// With start x 0, end x 400 and progress 50, the ship lands at x 200.
			vectorFinal *= (progress/100.0f);
			vectorFinal += startNode.transform.localPosition;
			ship.transform.localPosition = vectorFinal;
		}
	}
}

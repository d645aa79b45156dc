/*
 * Builds a table of world-space points, one per hex search-grid node, each dropped onto the
 * collider beneath it, and maps logical grid coordinates to those points.
 */
using UnityEngine;
using battle.Common;

namespace Rendering.Pathfinding
{
	public class SearchGridVisual
	{
		public const float cellRadius = .9f;
		private Pf.HexGrid searchGrid;
		private Vector3[] positions;
		public SearchGridVisual(Pf.HexGrid searchGrid)
		{
			this.searchGrid = searchGrid;
			this.positions = new Vector3[searchGrid.size.x * searchGrid.size.y];
			for(int row = 0; row < searchGrid.size.y; row++)
			{
				int rowOffset = row * searchGrid.size.x;
				for(int column = 0; column < searchGrid.size.x; column++)
				{
					int index = column + rowOffset;
					float positionX = searchGrid.nodes[index].position.x * cellRadius;
					float positionZ = searchGrid.nodes[index].position.y * cellRadius;
					Vector3 position = new Vector3(positionX, 0.0f, positionZ);
					// Casts straight down from 100 units above; if nothing is hit, the point keeps
					// height zero.
					Ray ray = new Ray(position + (Vector3.up * 100f), Vector3.down);
					RaycastHit hit;
					if(Physics.Raycast(ray, out hit))
					{
						position.y = hit.point.y;
					}
					positions[index] = position;
				}
			}
		}
		public Vector3 ToVector3(Vector2i position)
		{
			// Relies on each node's index matching the row-major slot (column + row × width)
			// filled by the constructor.
			int index = searchGrid.GetByLogic(position).index;
			return positions[index];
		}
	}
}

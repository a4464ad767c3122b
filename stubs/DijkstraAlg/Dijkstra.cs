// Stand-in for the DijkstraAlg Dijkstra snippet: single-source shortest paths over a cost matrix (a cost of 0 is no edge); path[v] is v's predecessor, -1 for none.
namespace DijkstraAlg
{
    public class Dijkstra
    {
        // The predecessor of each node on its shortest path from the source; NoNode for the source itself and
        // for nodes the source cannot reach.
        public int[] path;

        private const int NoNode = -1;

        // graph[u, v] is the cost of the edge u -> v; 0 (or any cost not above 0) means there is no edge.
        // The graph is read, never changed.
        public Dijkstra(ref float[,] graph, int source)
        {
            int count = graph == null ? 0 : graph.GetLength(0);
            path = new int[count];
            float[] distance = new float[count];
            bool[] done = new bool[count];
            for (int v = 0; v < count; v++)
            {
                path[v] = NoNode;
                distance[v] = float.PositiveInfinity;
            }
            if (source < 0 || source >= count)
            {
                return;
            }
            distance[source] = 0f;
            for (int step = 0; step < count; step++)
            {
                int u = NoNode;
                for (int v = 0; v < count; v++)
                {
                    if (!done[v] && !float.IsPositiveInfinity(distance[v]) && (u == NoNode || distance[v] < distance[u]))
                    {
                        u = v;
                    }
                }
                if (u == NoNode)
                {
                    break;
                }
                done[u] = true;
                int columns = graph.GetLength(1);
                for (int v = 0; v < count && v < columns; v++)
                {
                    float cost = graph[u, v];
                    if (done[v] || v == u || !(cost > 0f) || float.IsPositiveInfinity(cost))
                    {
                        continue;
                    }
                    if (distance[u] + cost < distance[v])
                    {
                        distance[v] = distance[u] + cost;
                        path[v] = u;
                    }
                }
            }
        }
    }
}

/*
 * Builds a grid of walkable or blocked cells around this object on Awake, can write that grid to a
 * JSON file, and answers path queries over it. GetFromPos maps a world position to a cell.
 * FindPath runs an A*-style search over the cells, using the shared openList and closeList fields
 * and storing scores and parent links on the cached nodes themselves. GetFirstPos and
 * FindVector2List wrap FindPath to return the next waypoint or the whole route. Awake must run
 * before any query, and the shared lists allow only one search at a time.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
/// <summary>
/// One grid cell: x and y index the nodes array, worldPos is its centre, and f, g, h and father are
/// scratch values rewritten by each search, with f = g + h.
/// </summary>
public class AStarNode
{
    public int x, y;
    public float f, g, h;
    public AStarNode father;
    public NodeType type;
    public Vector2 worldPos;

    public AStarNode(int x,int y,NodeType type,Vector2 worldPos)
    {
        this.x = x;
        this.y = y;
        this.type = type;
        this.worldPos = worldPos;
    }
}
public class AStarMgr : MonoBehaviour
{
    /// <summary>
    /// Points at the last instance whose Awake ran.
    /// </summary>
    public static AStarMgr  Instance;

    public bool isSpawnServerConfigFile;

    /// <summary>
    ///节点的半径
    /// </summary>
    public float m_NodeRadius;

    /// <summary>
    ///地图的宽
    /// </summary>
    public int mapW;
    /// <summary>
    /// 地图的高
    /// </summary>
    public int mapH;
    /// <summary>
    ///障碍物层
    /// </summary>
    public LayerMask layerMask;

    /// <summary>
    /// 节点
    /// </summary>
    private AStarNode[,] nodes;

    /// <summary>
    ///节点直径
    ///</summary>
    public float m_NodeDiameter;

    //确定外延的点
    public void Awake()
    {
        Instance = this;

        //初始化直径
        m_NodeDiameter = m_NodeRadius * 2;

        // Half of mapW and mapH is taken by integer division and subtracted as world units, so
        // with mapW 21 the corner sits 10 units left of this object.
        Vector2 leftBottomPos = transform.position;
        leftBottomPos.x = leftBottomPos.x - mapW / 2;
        leftBottomPos.y = leftBottomPos.y - mapH / 2;

        //开辟Nodes的空间
        nodes = new AStarNode[mapW, mapH];

        JObject fileJo = new JObject();
        fileJo["NodeDiameter"] = m_NodeDiameter;
        fileJo["NodeRadius"] = m_NodeRadius;
        fileJo["MapW"] = mapW;
        fileJo["MapH"] = mapH;

        JArray nodesArr = new JArray();
        for (int i = 0; i < mapW; ++i)
        {
            JArray nodeArr = new JArray();

            for (int j = 0; j < mapH; ++j)
            {
                Vector2 nodePos = leftBottomPos;
                // Each cell is centred half a diameter in from its lower-left corner: with radius
                // 0.5, cell (0,0) sits at corner + (0.5, 0.5) and cell (2,0) at corner + (2.5,
                // 0.5).
                nodePos.x = nodePos.x + i * m_NodeDiameter + m_NodeRadius;
                nodePos.y = nodePos.y + j * m_NodeDiameter + m_NodeRadius;

                // A cell is blocked when any collider on layerMask overlaps a sphere of node
                // radius at its centre; this is the 3D physics query, with the Vector2 widened to
                // z = 0.
                bool canWalk = !Physics.CheckSphere(nodePos, m_NodeRadius, layerMask);
                AStarNode node = new AStarNode(i, j, canWalk ? NodeType.Walk : NodeType.Stop, nodePos);
                nodes[i, j] = node;
                // Nodes in the JSON is a list of columns, each holding its cells in row order,
                // matching the nodes array.
                JObject jo = new JObject();
                jo["x"] = nodePos.x;
                jo["y"] = nodePos.y;
                jo["canWalk"] = canWalk;

                nodeArr.Add(jo);
            }

            nodesArr.Add(nodeArr);
        }

        fileJo["Nodes"] = nodesArr;
        //生成JSON文件
        if (isSpawnServerConfigFile)
        {
            using (StreamWriter sw = new StreamWriter(Application.streamingAssetsPath + "/AStar.json"))
            {
                sw.WriteLine(fileJo);
            }
        }
    }


    public AStarNode GetFromPos(Vector2 pos)
    {
        // Turns the offset from this object into a fraction of the map width: with mapW 20,
        // diameter 1 and pos.x = transform x + 5, xPercent = (5 + 10) / 20 = 0.75.
        float xPercent = (pos.x - transform.position.x + mapW / 2) / (mapW * m_NodeDiameter);
        float yPercent = (pos.y - transform.position.y + mapH / 2) / (mapH * m_NodeDiameter);

        // Points outside the map snap to the nearest edge cell.
        xPercent = Math.Clamp(xPercent, 0f, 1f);
        yPercent = Math.Clamp(yPercent, 0f, 1f);

        // Rounds to the nearest index: 0.75 * 19 = 14.25 gives column 14.
        int x = (int)Math.Round((mapW - 1) * xPercent);
        int y = (int)Math.Round((mapH - 1) * yPercent);

        // If nodes is not built yet or the index is out of range, the exception is swallowed and
        // null is returned, which FindPath reports as -1.
        try
        {
            return nodes[x, y];
        }
        catch 
        {
            return null;

        }
    }
    /// <summary>
    /// 获取 传入的开始点到目标点的 第一个可以走的目标点
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="endPos"></param>
    /// <returns></returns>
    public bool GetFirstPos(Vector2 startPos, Vector2 endPos, out Vector2 target)
    {
        target = Vector2.zero;
        List<AStarNode> aStarNodes;
        if (FindPath(startPos, endPos, out aStarNodes) == 0)
        {
            // Index 1 is the first step after the start. A single-node path, where start and end
            // share a cell, uses index 0, which carries endPos.
            target = aStarNodes[Math.Min(1, aStarNodes.Count - 1)].worldPos;
            return true;
        }

        return false;
    }
   

    ///<summary>
    ///此函数目的在于生成包含起始点到末尾点的坐标 List
   /// </summary>


    public void FindVector2List(Vector2 startPos, Vector2 endPos, out List<Vector2> vectorList)
    {
        List<AStarNode> nodePath;
        // The result code is discarded, and every failing case returns before anything is added,
        // so failure yields an empty vectorList.
        FindPath(startPos, endPos, out nodePath);

        vectorList = new List<Vector2>();
        foreach (var node in nodePath)
        {
            vectorList.Add(node.worldPos);
        }
    }



    private List<AStarNode> openList = new List<AStarNode>();
    private List<AStarNode> closeList = new List<AStarNode>();

    /// <summary>
    /// /寻路
    /// </summary>
    /// <param name="startPos">起始位置</param>
    /// <param name="endPos">目标位置</param>
    /// <param name="path">路径点容器	</param>
    /// <returns>
    /// 0：代表成功
    /// -1：代表某个点不存在、起点或终点无法移动，或找不到路径
    /// -3：代表起点和终点相同
    /// </returns>
    public int FindPath(Vector2 startPos, Vector2 endPos, out List<AStarNode> path)
    {
        path = new List<AStarNode>();

        //获取当前起点和目标点对应的节点
        AStarNode start = GetFromPos(startPos);
        AStarNode end = GetFromPos(endPos);
        //如果没有找到
        if (start == null || end == null)
        {
            return -1;
        }
        //如果起点或终点不能移动
        if (start.type == NodeType.Stop || end.type == NodeType.Stop)
        {
            return -1;
        }
        //如果是同一个点
        if (startPos == endPos)
        {
            return -3;
        }
        if ((start.x == end.x) && (start.y == end.y))
        {
            // A fresh node carries endPos, so the cached cell keeps its own worldPos.
            path.Add(new AStarNode(start.x, start.y, NodeType.Walk, endPos));
            return 0;
        }

        this.openList.Clear();
        this.closeList.Clear();

        #region 初始化阶段
        // Scores live on the shared nodes, so the start is reset here; other nodes are overwritten
        // when first reached in this run.
        start.father = null;
        start.f = 0;
        start.g = 0;
        start.h = 0;
        this.closeList.Add(start);

        #endregion
        do
        {
            ///探查x、y坐标位置的周围节点是否需要存入容器中
            FindNearlyNodeToOpenList(start.x - 1, start.y - 1, 1.4f, start, end);
            FindNearlyNodeToOpenList(start.x, start.y - 1, 1f, start, end);
            FindNearlyNodeToOpenList(start.x + 1, start.y - 1, 1.4f, start, end);
            FindNearlyNodeToOpenList(start.x - 1, start.y, 1f, start, end);
            FindNearlyNodeToOpenList(start.x + 1, start.y, 1f, start, end);
            FindNearlyNodeToOpenList(start.x - 1, start.y + 1, 1.4f, start, end);
            FindNearlyNodeToOpenList(start.x, start.y + 1, 1f, start, end);
            FindNearlyNodeToOpenList(start.x + 1, start.y + 1, 1.4f, start, end);
            //因为容器里没有数据，说明无法得到对应的路径
            if (this.openList.Count == 0)
            {
                return -1;
            }
            //对OpenList进行排序，目的就是找到最小的值的点为下一个点，并将上一个点存入closeList中
            //排序：先将OpenList容器里的数据根据每一个数据中的 f 值进行排序。则 f 值最小的数据将会存储在0号坐标上。
            this.openList.Sort(SortOpenList);

            //将该点存入closeList中，存储到该数据将不会成为下一个节点
            this.closeList.Add(this.openList[0]);
            //将下一个节点的值给start,循环将会继续执行
            start = this.openList[0];
            //移除OpenList容器为0的数据，因为下一个为最小的值已经给start了，则后续不会使用到
            this.openList.RemoveAt(0);


        } while (start != end);//如果当前点就不是最终点，就继续循环。
        path.Add(end);

        while (end != null && end.father != null)//如果当前这个点不是起点，但含有父对象
        {
            path.Add(end.father);//则将父对象中的数据添加到容器中
            //当前节点为父对象
            end = end.father;
            //一直循环，以此类推。则将这些点以终点到起点的相连
        }
        //此时容器中的点是以终点到起点的相反方向存储的。
        //翻转容器里的数据
        path.Reverse();

        //修正一下
        path[0] = new AStarNode(path[0].x, path[0].y, NodeType.Walk, startPos);
        path[path.Count - 1] = new AStarNode(path[path.Count - 1].x, path[path.Count - 1].y, NodeType.Walk, endPos);

        return 0;
    }

    /// <summary>
    /// 排序查找更改对象节点(用于list排序传入的委派方法)
    /// </summary>
    private int SortOpenList(AStarNode a, AStarNode b)
    {
        if (a == null || b == null)
        {
            throw new Exception(string.Format("错误，a:{0} b:{1}", a, b));
        }
        else
        {
            if (a.f > b.f)
                return 1;
            else if (a.f == b.f)
                return 0;
            else
                return -1;
        }
    }

    /// <summary>
    /// //用于判断查找节点后，将节点放入openlist容器中。
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="g"></param>
    /// <param name="father"></param>
    /// <param name="end"></param>
    private void FindNearlyNodeToOpenList(int x, int y, float g, AStarNode father, AStarNode end)
    {
        //不在循环区间内
        if (x < 0 || x >= mapW || y < 0 || y >= mapH)
        {
            return;
        }

        AStarNode node = nodes[x, y];
        //如果容器里面没有找到对象
        if (node == null)
        {
            return;
        }
        if (node.type == NodeType.Stop)
        {
            return;
        }
        //如果容器里面找到对象，但closeList里含有对象,或者find到的这个点在openlist里已经有了，
        //则不做这些点的判断，所有没有必要将另外的点添加到openlist里面了，也可以看这个点是否
        //更好
        if (closeList.Contains(node) || openList.Contains(node))
        {
            return;
        }

        // A node already in openList keeps its first father and g, even if this route would be
        // cheaper.
        node.father = father;
        node.g = father.g + g;
        // h is the Manhattan distance in cells: with the end at (5,5), the node at (2,3) and a
        // diagonal step from g 0, h = 5, g = 1.4 and f = 6.4.
        node.h = Math.Abs(end.x - node.x) + Math.Abs(end.y - node.y);
        node.f = node.g + node.h;

        openList.Add(node);
    }
    //绘制

    private void OnDrawGizmos()
    {
        //绘制地图红框
        Gizmos.DrawWireCube(transform.position, new Vector3(mapW, mapH, 0));

        // Before Awake only the outline is drawn. After it, each cell is drawn green if walkable
        // and red if blocked, shrunk by 0.1 so neighbouring cells stay distinct.
        if (nodes is not null)
        {
            foreach (AStarNode item in nodes)
            {
                //红色半透明
                Color color = Color.red;
                color.a = 0.5f;
                //绿色半透明
                Color color2 = Color.green;
                color2.a = 0.5f;
                Gizmos.color = item.type == NodeType.Walk ? color2 : color;

                Gizmos.DrawCube(item.worldPos, new Vector3(1, 1, 0) * (m_NodeDiameter - 0.1f));
            }
        }
    }
}

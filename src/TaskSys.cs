/*
 * Keeps the task list in CacheSvc current from server replies, raising TaskListUpdated after each,
 * and sends task completion and task data changes for a user.
 */
using Protocol;
using Protocol.Body;
using Protocol.DBModel;

public class TaskSys : SysRoot<TaskSys>
{
    public event System.Action TaskListUpdated;

    public override void Init()
    {
        base.Init();

        netSvc.AddMsgHandle(CMD.RspGetTask, RspTask);

    }

    private void RspTask(Msg msg)
    {
        cacheSvc.TaskList = msg.rspTask.UserTask;

        // 调用事件通知其他对象
        TaskListUpdated?.Invoke();
    }

    /// <summary>
    /// Like every send, this is dropped with an error log when the client is not connected.
    /// </summary>
    public void TaskChange(long uid, string description, bool isCompleted = true)
    {
        netSvc.SendMsg(new Msg
        {
            cmd = CMD.SndTaskChange,
            taskChange = new TaskChange
            {
                UId = uid,
                description = description,
                isCompleted = isCompleted
            }
        });
    }

    public void TaskDataChange(long uid, string taskType)
    {
        netSvc.SendMsg(new Msg
        {
            cmd= CMD.SndTaskDataChange,
            reqChangeTaskDatas = new ReqChangeTaskDatas
            {
                UId = uid,
                TaskType = taskType
            }
        }); 
    }
}

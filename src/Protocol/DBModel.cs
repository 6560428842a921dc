namespace Protocol.DBModel
{
    public class User
    {
        public int RoleId;
        public string RoleName;
        public string Head;
    }

    public class Friends
    {
        public long FriendUId;
        public string roleName;
        public string Head;
    }

    public class Bag
    {
        public int GoldCoinsNum;
        public int MasonryNum;
        public int SpiritNum;
        public int LoveNum;
    }

    public class ReqBag
    {
        public long UId;
    }
}

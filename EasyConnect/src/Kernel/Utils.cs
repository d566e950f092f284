namespace EasyConnect.Utils
{
    //CGICtrl.8.cs引用的命名空间，内核目前没有用到其中的类型
}

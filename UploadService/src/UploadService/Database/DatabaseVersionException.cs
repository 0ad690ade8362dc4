using System;namespace UploadService.Database{public class DatabaseVersionException:Exception{public DatabaseVersionException(string msg):base(msg){}}}

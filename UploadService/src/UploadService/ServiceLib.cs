using System;using System.Globalization;using UploadServiceCommon;namespace UploadService{public delegate void CommunicationEventHandler(object sender,CommunicationEventArgs args);}

// Stand-in for the Unity engine: WWWForm.data (the encoded form body), which GameServer.cs logs.
using System.Net.Http;

namespace UnityEngine
{
    public static class WWWFormData
    {
        extension(WWWForm form)
        {
            public byte[] data { get { return new FormUrlEncodedContent(form.fields).ReadAsByteArrayAsync().Result; } }
        }
    }
}

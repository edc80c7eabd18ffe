/*
 * Scan spins each frame, casting a fan of 256 flat 2-unit rays and writing their hit distances
 * into a material float array, then casts one sweeping ray and logs what it hits. ViewCastInfo and
 * EdgeInfo hold ray results and pairs of edge points. Hideable shows or hides its MeshRenderer on
 * field-of-view enter and leave, and starts hidden.
 */
using UnityEngine;

namespace HideSeek
{
    public struct ViewCastInfo
    {
        public bool hit;
        public Vector3 point;
        public float distance;
        public float angle;

        public ViewCastInfo(bool hit, Vector3 point, float distance, float angle)
        {
            this.hit = hit;
            this.point = point;
            this.distance = distance;
            this.angle = angle;
        }
    }

    public struct EdgeInfo
    {
        public Vector3 pointA;
        public Vector3 pointB;
        
        public EdgeInfo(Vector3 pointA, Vector3 pointB)
        {
            this.pointA = pointA;
            this.pointB = pointB;
        }
    }
    public class Hideable : MonoBehaviour,IHideable
    {
        private MeshRenderer render;
        
        private void Awake()
        {
            // The renderer is disabled from Awake, so the object stays invisible until OnFOVEnter.
            OnFOVLeave();
        }

        public void OnFOVEnter()
        {
            // Both FOV methods fetch and cache the renderer on first use.
            if (render == null)
            {
                render = GetComponent<MeshRenderer>();
            }
            render.enabled = true;
        }

        public void OnFOVLeave()
        {
            if (render == null)
            {
                render = GetComponent<MeshRenderer>();
            }
            render.enabled = false;

        }
    }


    public class Scan : MonoBehaviour
    {
        public float speed;

        public float angle;
        
        private float[] arrayFloat;

        public float rayLength;

        public Material mat;

        public float angle1 = 90;

        public float distance = 1f;

        public float rotatePerSecond = 90f;
        private void Start()
        {
            // Holds one distance per ray, matching the 256 rays cast each frame.
            arrayFloat = new float[256];
        }

        // Update is called once per frame
        void Update()
        {
            // Yaws at speed degrees per second while the transform stays upright.
            transform.Rotate(transform.up * Time.deltaTime * speed);
            UpdateRay();
            Look();
        }

        private void UpdateRay()
        {
            int index = 0;
            // Converts the angle field to radians as the half-width of the fan, split into 256
            // steps.
            float halfAngle = Mathf.Deg2Rad * angle;
            float angleStep = halfAngle * 2 / 256;
            for (int i = 1; i <= 256; i++)
            {
                // Ray i sits at i × step plus yaw + 180°, minus the half-width, so for i 1 to 256
                // the fan covers the range from minus to plus halfAngle around that heading. With
                // angle 45, the step is about 0.0061 rad.
                float curAngle = angleStep * i  + (transform.eulerAngles.y + 180) * Mathf.Deg2Rad - halfAngle;
                float dirX = Mathf.Cos(-curAngle);
                float dirZ = Mathf.Sin(-curAngle);
                Vector3 dir = new Vector3(dirX, 0, dirZ);
                Ray ray = new Ray(transform.position, dir);
                Debug.DrawLine(transform.position, dir.normalized * 2, Color.red);
                // Stores the hit distance within 2 units, or -1 when nothing is hit.
                if (Physics.Raycast(ray, out RaycastHit hit, 2))
                {
                    arrayFloat[index] = hit.distance;
                }
                else
                {
                    arrayFloat[index] = -1;
                }
                index++;
            }
            // Hands all 256 values to the shader property _FloatArray.
            mat.SetFloatArray("_FloatArray", arrayFloat);


        }

        private bool Look()
        {
            //从最左边扫描一直到最右边扫描
            if (LookAround(Quaternion.Euler(0, -angle1 / 2 + Mathf.Repeat(rotatePerSecond * Time.time, angle), 0),distance))
            {
                return true;
            }
            return false;
        }

        public bool LookAround(Quaternion rotation, float distance)
        {
            Debug.DrawRay(transform.position, rotation * transform.forward.normalized * distance, Color.red);

            // Casts along rotation × forward up to distance, and logs the name of any collider it
            // hits.
            if (Physics.Raycast(transform.position, rotation * transform.forward, out RaycastHit hit, distance))
            {
                Debug.Log("看到了：" + hit.collider.gameObject.name);
                
                return true;
            }
            return false;
        }

    }
}

namespace Ray.Aproject.DataStructureModule { public class X {} }

namespace Ray.Aproject.ConfigModule { public class X {} }

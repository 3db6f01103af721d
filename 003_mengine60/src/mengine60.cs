namespace mengine60 { public class mengine60 { } }
